/*
 * Turns an object into a Payload and back again. ObjectToPayload always encodes as JSON, attaches
 * a new five-byte shareData array and stamps the payload with whole seconds since a fixed
 * reference date. PayloadToObject reads encrytedData back using a content-type string and a
 * numeric Class code. The two helpers share the same content-type strings, so a payload only
 * round-trips when the reader passes the type the writer used.
 */
namespace SharedClient
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using ProtoBuf;
    using System;
    using System.IO;
    using System.Text;
    using System.Runtime.Serialization.Formatters.Binary;

    public class SerializationService : ISerializationService
    {
        public Payload ObjectToPayload(object obj)
        {
            var pload = new Payload();
            //perform serialization
            pload.encrytedData = ObjectToByteArray(obj, "application/json");
            // A new five-byte array; nothing in this class writes into it.
            pload.shareData = new byte[5];
            //timestamp
            DateTime refdate = new DateTime(2012, 1, 1, 0, 0, 0);
            DateTime currdate = DateTime.Now;
            // Integer division drops fractions, so 90.7 elapsed seconds are stored as 90.
            // DateTime.Now is local time.
            pload.timestamp = (currdate.Ticks - refdate.Ticks) / TimeSpan.TicksPerSecond;

            return pload;
        }
        /// <summary>
        /// Class only matters for JSON, where it selects the target type.
        /// </summary>
        public object PayloadToObject(Payload pload,string type,int Class)
        {
            return ByteArrayToObject(pload.encrytedData,type,Class);
        }

        /// <summary>
        /// Null input gives null, and a type string that no branch matches gives an empty array
        /// from the untouched stream.
        /// </summary>
        static byte[] ObjectToByteArray(object obj, string type)
        {
           
            if (obj == null)
                return null;
           
            using (MemoryStream ms = new MemoryStream())
            {
                if (type == "application/octet-stream")
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, obj);
                }
                if (type == "application/protocol-buff")
                {
                    Serializer.Serialize(ms, obj);

                }
                // JSON bypasses the stream and returns the UTF-8 bytes directly.
                if (type == "application/json")
                {
                    string jsonString = JsonConvert.SerializeObject(obj);
                    return Encoding.UTF8.GetBytes(jsonString);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Only the octet-stream and JSON types produce an object; any other type string returns
        /// null.
        /// </summary>
        static object ByteArrayToObject(byte[] arrBytes, string type,int Class)
        {
            
            using (MemoryStream memStream = new MemoryStream())
            {
                object obj = null;
                if (type == "application/octet-stream")
                {
                    var bf = new BinaryFormatter();
                    memStream.Write(arrBytes, 0, arrBytes.Length);
                    // Rewinds after the write, since Deserialize reads from the current position,
                    // which would otherwise be at the end.
                    memStream.Seek(0, SeekOrigin.Begin);
                    obj = bf.Deserialize(memStream);
                }
                if(type == "application/json")
                {
                    string jsonString = Encoding.UTF8.GetString(arrBytes);
                    // Codes 0 to 6 map to string, SolleTecInfo, bool, SolleTecCode,
                    // AuthenticationStatus, BalanceEnquiry and ConsumeResponse, in that order.
                    switch (Class)
                    {
                        case 0:
                            obj = JsonConvert.DeserializeObject<string>(jsonString);
                            break;
                        case 1:
                            obj = JsonConvert.DeserializeObject<SolleTecInfo>(jsonString);
                            break;
                        case 2:
                            obj = JsonConvert.DeserializeObject<bool>(jsonString);
                            break;
                        case 3:
                            obj = JsonConvert.DeserializeObject<SolleTecCode>(jsonString);
                            break;
                        case 4:
                            obj = JsonConvert.DeserializeObject<AuthenticationStatus>(jsonString);
                            break;
                        case 5:
                            obj = JsonConvert.DeserializeObject<BalanceEnquiry>(jsonString);
                            break;
                        case 6:
                            obj = JsonConvert.DeserializeObject<ConsumeResponse>(jsonString);
                            break;
                        // An unknown Class leaves obj null.
                        default:
                            break;
                    }
                    
                }
                return obj;
               
            }
        }
    }
}
