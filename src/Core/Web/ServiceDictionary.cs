using System.Collections.Generic;
using System.Text.Json;

namespace SoldeVex.PriveBex.Core.Web
{
    public class ServiceDictionary
    {
        private static readonly ServiceDictionary instance = new ServiceDictionary();

        public static ServiceDictionary Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A JSON array of objects as dictionaries; each value's ToString() is its plain value.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> DeserializeDictionary(string json)
        {
            return JsonSerializer.Deserialize<List<Dictionary<string, object>>>(json);
        }
    }
}
