/*
 * Data classes made only of auto-properties. Startup sets a DefaultContractResolver, so JSON keeps
 * their exact names, such as name and mutierer.
 */
using System;

namespace BWPMModels
{
    public class Schulhaus
    {
        public int ID { get; set; }
        public string name { get; set; }
        public DateTime erstellt_am { get; set; }
        public DateTime mutiert_am { get; set; }
        public string mutierer { get; set; }
    }

    public class User
    {
        public int ID { get; set; }
        public string name { get; set; }
        public DateTime erstellt_am { get; set; }
        public DateTime mutiert_am { get; set; }
        /// <summary>
        /// Unlike Schulhaus.mutierer, this is an int: the tests expect 1 here and a 36-character id
        /// string there.
        /// </summary>
        public int mutierer { get; set; }
    }

    public class MenuItem
    {
        public string ID { get; set; }
        public string text { get; set; }
        public string parentId { get; set; }
        public string url { get; set; }
    }
}
