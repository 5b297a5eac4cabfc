/*
 * Response listing the users returned as potential signers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    public class ResponseGetPotentialSigners : ResponseBase
    {
        [JsonProperty("potentialSigners")]
        public List<UserEntity> PotentialSigners { get; set; }
    }
}
