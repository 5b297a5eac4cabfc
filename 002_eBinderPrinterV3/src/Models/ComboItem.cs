/*
 * Pairs an integer ID with display text; ToString returns Text, so Text must not be null when the
 * item is shown.
 */
namespace eBinderPrinterV3.Models
{
    public class ComboItem
    {
        public int ID { get; set; }
        public string Text { get; set; }
        public override string ToString()
        {
            return Text.ToString();
        }
    }
}
