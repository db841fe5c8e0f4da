/*
 * Defines the request body that the grid edit actions bind to, plus a helper that builds the
 * navigation menu. ICRUDModel carries the grid's action, key and single record along with batch
 * lists, but the controllers read only value. MenuItems fetches MenuItem/{usertype} from the
 * backend and maps each entry to an AppMenuItem holding id, text, parentId and url.
 */
using System;
using System.Collections.Generic;
using BWPMModels;

namespace App.Models
{
    public class ICRUDModel<T> where T : class
    {
        public string action { get; set; }
        public string table { get; set; }
        public string keyColumn { get; set; }
        public object key { get; set; }
        public T value { get; set; }
        public List<T> added { get; set; }
        public List<T> changed { get; set; }
        public List<T> deleted { get; set; }
        public IDictionary<String, Object> @params { get; set; }
    }


    public class AppMenuItem
    {


        public string id { get; set; }
        public string text { get; set; }
        public string parentId { get; set; }
        public string url { get; set; }


        /// <summary>
        /// Returns null when the GET does not succeed; an empty usertype requests the bare MenuItem
        /// path.
        /// </summary>
        public static List<object> MenuItems(string usertype)
        {
            Helper.HttpClientHelper NET = new Helper.HttpClientHelper();
            NET.CallService("MenuItem", usertype, "GET", null);
            if (NET.Results.resultstatus)
            {
                List<object> menu = new List<object>();
                List<MenuItem> ItemListe = Newtonsoft.Json.JsonConvert.DeserializeObject <List<MenuItem>>( NET.Results.daten );
                foreach (MenuItem Item in ItemListe ) 
                {
                    menu.Add(
                        new AppMenuItem
                        {
                            id = Item.ID,
                            text = Item.text,
                            parentId = Item.parentId,
                            url = Item.url
                        }); 
                }
                return menu;
            }
            else 
                return null;
        }

    }
}
