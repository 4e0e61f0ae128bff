/*
 * Reports the outcome of an operation as a success flag, an error message and extra operation
 * info, and serializes them to JSON.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;

namespace BralaZa.LandeNor.Hardware.Common
{
    [DataContract]
    public class KKMOperationResult
    {
        /// <summary>
        /// Состояние выполнения операции
        /// </summary>
        [DataMember]
        public bool success { get; set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        [DataMember]
        public string errorMessage { get; set; }

        /// <summary>
        /// Репорты, токен сессии
        /// </summary>
        [DataMember]
        public string operationInfo { get; set; }

        /// <summary>
        /// The lower-case member names become the JSON keys as written, in alphabetical order:
        /// errorMessage, operationInfo, success. The rewind matters: without it ReadToEnd starts at
        /// the end and returns an empty string.
        /// </summary>
        public string ToJSON()
        {
            var stream = new MemoryStream();
            var serializer = new DataContractJsonSerializer(typeof(KKMOperationResult));
            serializer.WriteObject(stream, this);
            stream.Position = 0;
            StreamReader sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }
    }
}
