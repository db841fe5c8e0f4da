/*
 * Backs the user grid. Index renders the view without data, and UrlDatasource loads every user
 * from the backend user endpoint and applies the grid's search, sort, filter and paging in memory.
 * Update, Insert and Remove forward single-record edits, each through its own HttpClientHelper.
 * Success is read from resultstatus after a GET and from resultstatuscode after PUT, POST or
 * DELETE. Insert and Remove stamp mutierer as a numeric user id with 1 as fallback, and a failed
 * call renders a view instead of returning JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
    public class UserController : Controller
    {
        private readonly UserManager<AppUser> _userManager;
        private readonly SignInManager<AppUser> _signInManager;

        public UserController(UserManager<AppUser> userManager, SignInManager<AppUser> signInManager)
        {
            _userManager = userManager;
            _signInManager = signInManager;
        }

        [Authorize]
        public IActionResult Index()
        {


            return View();
        }

        /// <summary>
        /// Methode zum holen der Daten
        /// </summary>
        [HttpPost]
        public IActionResult UrlDatasource([FromBody]DataManagerRequest dm)
        {


            HttpClientHelper NET = new HttpClientHelper();

            NET.CallService("user", "", "GET", null);
            if (!NET.Results.resultstatus)
                return View();
            else
            {
                List<User> h = new List<User>();
                h = JsonConvert.DeserializeObject<List<User>>(NET.Results.daten);


                ViewBag.DataSource = h;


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
                    // Every Where predicate uses the operator of the first entry.
                    DataSource = operation.PerformFiltering(DataSource, dm.Where, dm.Where[0].Operator);
                }
                // The total is taken before Skip and Take so the pager sees all matching users;
                // e.g. 25 matches with Skip 20 and Take 10 yield 5 rows and count 25.
                int count = DataSource.Cast<User>().Count();
                if (dm.Skip != 0)
                {
                    DataSource = operation.PerformSkip(DataSource, dm.Skip);   //Paging
                }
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
        /// Anwendeer aktualisieren
        /// </summary>
        /// <param name="value">
        /// Die zu aktualisierenden Daten
        /// </param>
        public ActionResult Update([FromBody]ICRUDModel<User> value)
        {

            HttpClientHelper NET = new HttpClientHelper();
            User D = new User();
            // D is the same object as value.value, so the posted record is sent unchanged.
            D = value.value;


            // PUT targets user/{ID}, and success requires resultstatuscode "OK", the name of a 200
            // status.
            NET.CallService("user", D.ID.ToString(), "PUT", value.value);
            if (NET.Results.resultstatuscode != "OK")
                return View();

            return Json(value.value);
        }

        /// <summary>
        /// Anwender einfügen
        /// </summary>
        /// <param name="value">
        /// Die zu anzulegenden Daten
        /// </param>
        public ActionResult Insert([FromBody]ICRUDModel<User> value)
        {
            HttpClientHelper NET = new HttpClientHelper();
            User D = new User();
            D = value.value;
            D.mutiert_am = DateTime.Now;
            try {
                // Convert.ToInt32 turns "42" into 42 and a null id into 0; a non-numeric id throws
                // and is replaced by 1.
                D.mutierer =  Convert.ToInt32(_userManager.GetUserId(HttpContext.User));
            }catch {
                D.mutierer = 1;
            }

           D.erstellt_am = DateTime.Now;

            // POST ignores the key argument, so the record goes to the collection path user.
            NET.CallService("user", "", "POST", D);
            if (NET.Results.resultstatuscode != "OK")
                return View();

            return Json(value.value);

        }

        public ActionResult Remove([FromBody]CRUDModel<User> value)
        {
            HttpClientHelper NET = new HttpClientHelper();
            User D = new User();
            D.mutiert_am = DateTime.Now;
            try {
                D.mutierer =  Convert.ToInt32(_userManager.GetUserId(HttpContext.User));
            }catch {
                D.mutierer = 1;
            }

           D.erstellt_am = DateTime.Now;

            // The grid's key selects the record through the path user/{key}.
            NET.CallService("user", value.Key.ToString(), "DELETE", D);
            if (NET.Results.resultstatuscode != "OK")
                return View();

            return Json(value);
        }

    }
}
