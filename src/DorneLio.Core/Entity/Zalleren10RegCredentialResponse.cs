using System.Runtime.Serialization;

namespace DorneLio.Core.Entity
{
    /*
      This data contract represents the two types of responses received from the server.
      Since the response will need deserialised if the Reg failed, we will need to use a type between the two
      The Message parameter should not be visible to the person using the application! 
    */
    [DataContract]
    public class Zalleren10RegCredentialResponse
    {
        [DataMember]
        public bool Status{ get; set; }

        /// <summary>
        /// Message may be absent in the payload, leaving it null after deserialisation.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Message{ get; set; }
    }
}
