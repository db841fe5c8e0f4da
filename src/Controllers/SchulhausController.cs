/*
 * Serves the school-building grid. Index loads all Schulhaus records from the backend service for
 * the first render. UrlDatasource reloads them and applies the grid's search, sort, filter and
 * paging on the web server, while Update, Insert and Remove forward single-record edits. Every
 * action creates its own HttpClientHelper and reads the flag its call type sets: resultstatus
 * after GET, resultstatuscode after PUT, POST or DELETE. Edits stamp mutiert_am and mutierer
 * before sending, and a failed call renders a view instead of returning JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using App.Helper;
using App.Models;
using BWPMModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Syncfusion.EJ2.Base;



namespace App.Controllers
{
    [Authorize]
    public class SchulhausController : Controller
    {
        private readonly UserManager<AppUser> _userManager;
        private readonly SignInManager<AppUser> _signInManager;


        public SchulhausController(UserManager<AppUser> userManager, SignInManager<AppUser> signInManager)
        {

            _userManager = userManager;
            _signInManager = signInManager;


            // Default value; on a successful load Index replaces it with the ShowAdmin setting
            // read from appsettings.
            ViewBag.showadmin = "true";
        }

        [Authorize]
        public IActionResult Index()
        {
            HttpClientHelper NET = new HttpClientHelper();

            NET.CallService("Schulhaus", "", "GET", null);
            // GET sets resultstatus only when the request completed with a 2xx status, and daten
            // is filled only in that case.
            if (!NET.Results.resultstatus)
                return View();
            else
            {
                List<Schulhaus> h = new List<Schulhaus>();
                h = JsonConvert.DeserializeObject<List<Schulhaus>>(NET.Results.daten);
                ParameterHelper P = new ParameterHelper();
                ViewBag.showadmin = P.GetParameter("ShowAdmin");

                ViewBag.DataSource = h;
                return View();
            }
        }



        /// <summary>
        /// Methode zum holen der Daten
        /// </summary>
        [HttpPost]
        public IActionResult UrlDatasource([FromBody]DataManagerRequest dm)
        {


            HttpClientHelper NET = new HttpClientHelper();

            NET.CallService("Schulhaus", "", "GET", null);
            if (!NET.Results.resultstatus)
                return View();
            else
            {
                List<Schulhaus> h = new List<Schulhaus>();
                h = JsonConvert.DeserializeObject<List<Schulhaus>>(NET.Results.daten);
                ParameterHelper P = new ParameterHelper();
                ViewBag.showadmin = P.GetParameter("ShowAdmin");

                ViewBag.DataSource = h;


                // All operations run in memory on the full list, in this order: search, sort,
                // filter, count, then skip and take.
                IEnumerable DataSource = h;
                DataOperations operation = new DataOperations();
                if (dm.Search != null && dm.Search.Count > 0)
                {
                    DataSource = operation.PerformSearching(DataSource, dm.Search);  //Search
                }
                if (dm.Sorted != null && dm.Sorted.Count > 0) //Sorting
                {
                    DataSource = operation.PerformSorting(DataSource, dm.Sorted);
                }
                if (dm.Where != null && dm.Where.Count > 0) //Filtering
                {
                    // Every Where predicate is combined using the operator of the first entry.
                    DataSource = operation.PerformFiltering(DataSource, dm.Where, dm.Where[0].Operator);
                }
                // Counted after filtering but before paging, so the grid gets the total of
                // matching rows; e.g. 50 records with 30 matching, Skip 10 and Take 10 return 10
                // rows with count 30.
                int count = DataSource.Cast<Schulhaus>().Count();
                if (dm.Skip != 0)
                {
                    DataSource = operation.PerformSkip(DataSource, dm.Skip);   //Paging
                }
                // A Skip or Take of zero leaves that step out, so Take 0 returns every remaining
                // row.
                if (dm.Take != 0)
                {
                    DataSource = operation.PerformTake(DataSource, dm.Take);
                }
                // With RequiresCounts the grid expects an object holding result and count;
                // otherwise the bare list is returned.
                return dm.RequiresCounts ? Json(new { result = DataSource, count = count }) : Json(DataSource);
            }
        }


        /// <summary>
        /// Aktualisieren eines Schlhauses
        /// </summary>
        /// <param name="value">
        /// Die zu aktualisierenden Daten
        /// </param>
        public ActionResult Update([FromBody]ICRUDModel<Schulhaus> value)
        {

            HttpClientHelper NET = new HttpClientHelper();
            Schulhaus D = new Schulhaus();
            // D refers to the posted record itself, so the stamps below also land in value.value,
            // which is both sent and echoed back.
            D = value.value;

            D.mutiert_am = DateTime.Now;
            D.mutierer =  Convert.ToString(_userManager.GetUserId( HttpContext.User));


            // The record's ID is appended to the path, giving Schulhaus/{ID}.
            NET.CallService("Schulhaus", D.ID.ToString (), "PUT", value.value);
            // resultstatuscode holds the HttpStatusCode name, so only a 200 response compares
            // equal to "OK".
            if (NET.Results.resultstatuscode != "OK")
                return View();

            return Json(value.value);
        }

        /// <summary>
        /// Neuen Schlhaus einfügen
        /// </summary>
        /// <param name="value">
        /// Die zu anzulegenden Daten
        /// </param>
        public ActionResult Insert([FromBody]ICRUDModel<Schulhaus> value)
        {
            HttpClientHelper NET = new HttpClientHelper();
            Schulhaus D = new Schulhaus();
            D = value.value;
            D.mutiert_am = DateTime.Now;
            D.mutierer =  Convert.ToString(_userManager.GetUserId(HttpContext.User));
            D.erstellt_am = DateTime.Now;

            NET.CallService("Schulhaus", "", "POST", D);
            if (NET.Results.resultstatuscode != "OK")
                return View();

            return Json(value.value);

        }

        public ActionResult Remove([FromBody]CRUDModel<Schulhaus> value)
        {
            HttpClientHelper NET = new HttpClientHelper();
            Schulhaus D = new Schulhaus();
            D.mutiert_am = DateTime.Now;
            D.mutierer =  Convert.ToString(_userManager.GetUserId(HttpContext.User));

            // Only the grid's key selects the record, through the path Schulhaus/{key}.
            NET.CallService("Schulhaus", value.Key.ToString(), "DELETE", D);
            if (NET.Results.resultstatuscode != "OK")
                return View();

            // Echoes the grid's delete payload back to it.
            return Json(value);
        }

    }
}
