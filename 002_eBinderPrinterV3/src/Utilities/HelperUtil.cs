/*
 * Static helpers that encrypt and decrypt bytes with the Windows Data Protection API through a
 * stream, and that rotate a bitmap about its center; the private constructor keeps the class from
 * being instantiated.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace eBinderPrinterV3.Utilities
{
    public sealed class HelperUtil
    {
        private HelperUtil() { }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly byte[] defaultEntropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Rejects a null or empty buffer, a null stream and a non-null but empty entropy array; a
        /// null entropy falls back to the class default. Returns the number of encrypted bytes
        /// written, or 0 when the stream cannot be written.
        /// </summary>
        public static int EncryptDataToStream(byte[] Buffer, byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (Buffer == null)
                throw new ArgumentNullException("Buffer");
            if (Buffer.Length <= 0)
                throw new ArgumentException("Buffer");
            if (Entropy != null && Entropy.Length <= 0)
                throw new ArgumentException("Entropy");
            if (S == null)
                throw new ArgumentNullException("S");


            int length = 0;
            byte[] entropy = (Entropy == null) ? defaultEntropy : Entropy;
            //Encrypt the data.
            byte[] encryptedData = ProtectedData.Protect(Buffer, entropy, Scope);

            //Write the encrypted data to a stream.
            if (S.CanWrite && encryptedData != null)
            {
                S.Write(encryptedData, 0, encryptedData.Length);
                length = encryptedData.Length;
            }

            return length;
        }

        public static byte[] DecryptDataFromStream(byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (S == null)
                throw new ArgumentNullException("S");
            if (Entropy != null && Entropy.Length <= 0)
                throw new ArgumentException("Entropy");

            // Reads S.Length bytes from the stream's current position, so the stream should be at
            // its start. The entropy and scope must match those used to encrypt, or Unprotect
            // throws.
            int length = (int)S.Length;
            byte[] inBuffer = new byte[length];
            byte[] outBuffer;

            // Read the encrypted data from a stream.
            if (S.CanRead)
            {
                S.Read(inBuffer, 0, length);

                byte[] entropy = (Entropy == null) ? defaultEntropy : Entropy;

                outBuffer = ProtectedData.Unprotect(inBuffer, entropy, Scope);
            }
            else
            {
                throw new IOException("Could not read the stream.");
            }

            return outBuffer;
        }

        /// <summary>
        /// Returns a new bitmap of the same size as the source, so parts that rotate outside the
        /// original bounds are clipped; the caller owns the returned bitmap.
        /// </summary>
        public static Bitmap RotateImage(Bitmap bmp, int angle)
        {
            Bitmap returnBitmap = new Bitmap(bmp.Width, bmp.Height);
            returnBitmap.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
            using (Graphics g = Graphics.FromImage(returnBitmap))
            {
                // Moves the origin to the center, rotates by angle degrees, then moves back, so
                // the turn happens about the midpoint; integer division puts that point at 50,50
                // for a 101 by 101 image.
                g.TranslateTransform(bmp.Width / 2, bmp.Height / 2);
                g.RotateTransform(angle);
                g.TranslateTransform(-bmp.Width / 2, -bmp.Height / 2);
                g.DrawImage(bmp, new Point(0, 0));
            }

            return returnBitmap;
        }

    }
}
