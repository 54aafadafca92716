/*
 * Serves the AutoVille site from one MVC controller: visitors browse approved car and bike
 * listings, sign up and log in, users post ads with an optional photo, and admins approve or
 * delete listings and buy requests. Each action works through the single db context field and
 * saves its own changes. Login state lives in session keys, "email" for a user and "Admin" for an
 * admin, and OnActionExecuting checks "Admin" before the admin actions run. Passwords are stored
 * as a salt followed by a PBKDF2 hash, which Hash produces when accounts are created or reset and
 * when a login is checked. Listings and buy requests start as "Pending" and are moved to
 * "Approved" by the admin actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AutoVille.Models;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Dynamic;

namespace AutoVille.Controllers
{
    public class AutoVilleController : Controller
    {
        /// <summary>
        /// One context per controller instance; every action below reads and saves through it.
        /// </summary>
        DBEntities db = new DBEntities();

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The action name is lower-cased before the lookup, so "Cdelete" and "Delete" both
            // match their entries. Any action not named in this space-separated list runs without
            // an admin session.
            if (Session["Admin"] == null && "adminhome approve update bupdate cdelete bdelete delete detailcar viewreq rapr".Split().Contains(filterContext.ActionDescriptor.ActionName.ToLower()))
                filterContext.Result = RedirectToAction("Log");
        }

        /// <summary>
        /// With a null stored value a fresh salt is made; otherwise the salt is read back from the
        /// stored string so a login attempt hashes with the same salt as the saved password.
        /// </summary>
        static string Hash(string passwd, string stored)
        {
            // Guid format "N" gives 32 hex characters, which is why Substring(0, 32) recovers the
            // salt. A non-null stored value shorter than 32 characters makes Substring throw.
            string salt = stored == null ? Guid.NewGuid().ToString("N") : stored.Substring(0, 32);
            // The result is the 32-character salt plus the Base64 of 32 derived bytes (44
            // characters), so every stored password is 76 characters long.
            return salt + Convert.ToBase64String(new System.Security.Cryptography.Rfc2898DeriveBytes(passwd, System.Text.Encoding.UTF8.GetBytes(salt), 10000).GetBytes(32));
        }

        public ActionResult Index()
        {
            ViewBag.Title = "Index";
            return View(db.Cars.Where(n=>n.status.Equals("Approved")).ToList());
        }
        public ActionResult Log()
        {
            ViewBag.Title = "Log In";
            return View();
        }
        [HttpPost]
        public ActionResult Log(Models.Login l)
        {
            // If no login row has this name, stored is null and a random salt is used, so the hash
            // cannot match any row and the lookup below returns null.
            l.passwd = Hash(l.passwd, db.Logins.Find(l.uname)?.passwd);
            // Only the exact string "User" takes the user branch; any other type goes to the admin
            // branch, where it must still match the row's stored type.
            if(l.type.Equals("User")){
                var log=db.Logins.SingleOrDefault(login=>login.uname.Equals(l.uname) && login.passwd.Equals(l.passwd) && login.type.Equals(l.type));
                if (log == null)
                {
                    return HttpNotFound();
                }
                else
                {
                    if (l.passwd.Equals(log.passwd))
                    {
                        // A user session is marked by the "email" key, which Adv later reads as
                        // the ad owner's id.
                        Session["email"] = l.uname;
                        return RedirectToAction("Ad");
                    }
                    else
                    {
                        return RedirectToAction("Log");
                    }
                }
            }
            else
            {
                var log = db.Logins.SingleOrDefault(login => login.uname.Equals(l.uname) && login.passwd.Equals(l.passwd) && login.type.Equals(l.type));
                if (log == null)
                {
                    return HttpNotFound();
                }
                else
                {
                    if (l.passwd.Equals(log.passwd))
                    {
                        // Setting "Admin" is what lets the actions listed in OnActionExecuting run
                        // without being redirected to Log.
                        Session["Admin"] = l.type;
                        return RedirectToAction("Adminhome");
                    }
                    else
                    {
                        return RedirectToAction("Log");
                    }
                }
            }
        }

        public ActionResult Sign()
        {
            ViewBag.Title = "Sign Up";
            return View();
        }
        [HttpPost]
        public ActionResult SignU()
        {
            Models.User u = new Models.User();
            u.name = Request["name"];
            u.residence = Request["address"];
            u.contact = Request["contact"];
            u.email = Request["email"];
            Models.Login l = new Models.Login();
            l.uname = Request["email"];
            // A null stored value makes Hash create a new salt for this account.
            l.passwd = Hash(Request["passwd"], null);
            l.type = "User";
            db.Users.Add(u);
            // The User row is saved before the Login row, so if the second save throws, the User
            // row stays stored without a login.
            db.SaveChanges();
            db.Logins.Add(l);
            db.SaveChanges();
            return RedirectToAction("Log");
        }

        public ActionResult Bikes()
        {
            List<Bike> a = db.Bikes.Where(n => n.status.Equals("Approved")).ToList();
            ViewBag.Title = "Bikes";
            return View(a);
        }

        public ActionResult Cars()
        {
            List<Car> a = db.Cars.Where(n => n.status.Equals("Approved")).ToList();
            ViewBag.Title = "Cars";
            return View(a);
        }

        public ActionResult Detailcar(int id)
        {
                        // An ExpandoObject lets one view receive both lists as Car and Bike
                        // properties; Adminhome, approve and Delete build the same shape.
                        dynamic mymodel = new ExpandoObject();
            
            mymodel.Car      = db.Cars.Where(n => n.status.Equals("Pending")).ToList();
            mymodel.Bike    = db.Bikes.Where(n => n.status.Equals("Pending")).ToList();

            Session["type"] = "Admin";

            return View("Adminhome", mymodel);
        
        }

        public ActionResult Forgot()
        {
            ViewBag.Title = "Password Reset";
            return View();
        }
        [HttpPost]
        public ActionResult ForgotP()
        {
            Login l = db.Logins.Find(Request["email"]);
            if (l == null)
                return HttpNotFound();
            // A reset gets a new salt rather than reusing the old one.
            l.passwd = Hash(Request["passwd"], null);
            db.SaveChanges();
            return RedirectToAction("Log");
        }

        public ActionResult Ad(){
            ViewBag.Title = "Post Ad";
            return View();
        }
        public ActionResult Carad()
        {
            ViewBag.Title = "Post Ad";
            return View();
        }
        public ActionResult Bikead()
        {
            ViewBag.Title = "Post Ad";
            return View();
        }
        [HttpPost]
        public ActionResult Adv()
        {
            // A missing "type" field makes Equals throw, and a value other than "car" or "bike"
            // saves nothing and simply redirects.
            if (Request["type"].Equals("car")){
                Models.Car c = new Models.Car();
                c.make = Request["make"];
                c.model = Request["cmodel"];
                c.color = Request["color"];
                c.year = Request["year"];
                c.horesepower = Request["hp"];
                c.transmission = Request["trans"];
                c.milage = Request["mileage"];
                c.reg_city = Request["regc"];
                // Int32.Parse throws on an empty or non-numeric price, so the ad is not saved.
                c.ask_price = Int32.Parse(Request["price"]);
                c.addl_comm = Request["comm"];
                // Comes from the session key set at user login; without that login the owner id is
                // null.
                c.usr_id = (string)Session["email"];
                c.status = "Pending";
                HttpPostedFileBase file = Request.Files[0];
                if (file != null)
                {
                    string path = System.Web.HttpContext.Current.Server.MapPath("~/Content/carimages");
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    // The new Guid (default hyphenated form) is prefixed to the uploaded name, so
                    // two uploads of "a.jpg" are stored under different names; only this name, not
                    // the full path, is kept in img_path.
                    string name = Guid.NewGuid() + Path.GetFileName(file.FileName);
                    file.SaveAs(Path.Combine(path, name));
                    c.img_path = name;
                }
                db.Cars.Add(c);
                db.SaveChanges();
            }
            else if (Request["type"].Equals("bike")){
                Models.Bike b = new Models.Bike();
                b.make = Request["make"];
                b.model = Request["cmodel"];
                b.color = Request["color"];
                b.year = Request["year"];
                b.horsepower = Request["hp"];
                b.reg_city = Request["regc"];
                b.milage = Request["mileage"];
                // Same parsing rule as the car price: bad input throws before anything is saved.
                b.ask_price = Int32.Parse(Request["price"]);
                b.addl_comm = Request["comm"];
                b.usr_id = (string)Session["email"];
                b.status = "Pending";
                HttpPostedFileBase file = Request.Files[0];
                if (file != null)
                {
                    string path = System.Web.HttpContext.Current.Server.MapPath("~/Content/bikeimages");
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    string name = Guid.NewGuid() + Path.GetFileName(file.FileName);
                    file.SaveAs(Path.Combine(path, name));
                    b.img_path = name;
                }
                db.Bikes.Add(b);
                db.SaveChanges();
            }
            return RedirectToAction("Ad");
        }

        public ActionResult Ends()
        {  
            // Abandoning the session clears both "email" and "Admin", so admin actions redirect to
            // Log afterward.
            Session.Abandon();
            return RedirectToAction("log");
        }

        public ActionResult Adminhome()
        {
            
            ViewBag.Title = "Admin Portal";

            dynamic mymodel = new ExpandoObject();
            // Unlike Index and Cars, this loads every listing whatever its status.
            mymodel.Car = db.Cars.ToList();
            mymodel.Bike = db.Bikes.ToList();

            Session["type"] = "Admin";
            
            return View("Adminhome", mymodel);
        
        }//Adminhome

        public ActionResult approve()
        {

            ViewBag.Title = "Approve";

            dynamic mymodel = new ExpandoObject();
            mymodel.Car = db.Cars.Where(n => n.status.Equals("Pending")).ToList();
            mymodel.Bike = db.Bikes.Where(n => n.status.Equals("Pending")).ToList();

            Session["type"] = "Admin";

            return View("Adminhome",mymodel);

        }//approve

        public ActionResult update(int id)
        {
            // Find returns null for an unknown id, and the next line then throws a
            // NullReferenceException.
            Car c = db.Cars.Find(id);

            c.status = "Approved";

            db.SaveChanges();

            // Redirecting to approve shows the pending list without the item just approved.
            return RedirectToAction("approve");

        }//update

        public ActionResult bupdate(int id)
        {
            Bike b = db.Bikes.Find(id);

            b.status = "Approved";

            db.SaveChanges();

            return RedirectToAction("approve");

        }

        public ActionResult Cdelete(int id)
        {
            Car c = db.Cars.Find(id);
            // The row is removed from the context, then deleted from the database by SaveChanges.
            db.Cars.Remove(c);
            db.SaveChanges();

            return RedirectToAction("delete");
        }
        public ActionResult bdelete(int id)
        {
            Bike b = db.Bikes.Find(id);
            db.Bikes.Remove(b);
            db.SaveChanges();

            return RedirectToAction("delete");
        }


        public ActionResult Create()
        {
            ViewBag.Title = "Create Ad";
            return View();
        }


        public ActionResult Delete()
        {
            ViewBag.Title = "Delete Ad";

            dynamic mymodel = new ExpandoObject();

            // These queries are not materialized here; they run when the view enumerates them,
            // while the other admin actions pass ready-made lists.
            mymodel.Car = from c in db.Cars
                                      select c;
            mymodel.Bike = from b in db.Bikes
                          select b;

            Session["type"] = "Admin";

            return View("Adminhome", mymodel);
        }

        public ActionResult Req()
        {
            BuyR b = new Models.BuyR();
            b.usr_id = Request["uid"];
            // A missing or non-numeric cid makes Int32.Parse throw before the request is stored.
            b.car_id = Int32.Parse(Request["cid"]);
            b.req_status = "Pending";
            db.BuyRs.Add(b);
            db.SaveChanges();
 
            // AllowGet lets this JSON be returned to a GET request, not only a POST.
            return Json(new { success=true, message="Message sent"},JsonRequestBehavior.AllowGet);
        }
        public ActionResult Viewreq()
        {
            ViewBag.Title = "View Requests";
            // Only pending requests are listed; once rapr approves a request, it no longer shows
            // here.
            var a = (db.BuyRs.Where(n => n.req_status.Equals("Pending"))).ToList();
            Session["type"] = "Admin";
            return View(a);
        }
        public ActionResult rapr(int id)
        {
            // An unknown id gives null and the next line throws, as in update.
            BuyR b = db.BuyRs.Find(id);
            b.req_status = "Approved";
            db.SaveChanges();

            return RedirectToAction("viewreq");
        }

        public ActionResult Sendemail()
        {
            var fromemail = Request["email"];
            var name=Request["name"];
            var message = Request["message"];

            try
            {
                MailAddress fromAddress = new MailAddress("feedback@mailer.example", "AutoVille");
                MailAddress toAddress = new MailAddress("feedback@mailer.example", "AutoVille");
                const string frompawd = "SMTP_PASSWORD_PLACEHOLDER";
                const string subject = "Feedback";
                // The sender's name, email and message go into the body verbatim; the sender's
                // address is not used as the mail's From.
                string body = "Name : "+name+"\n\nEmail : "+fromemail+"\n\nMessage :\n"+message;

                // Port 587 with EnableSsl upgrades the connection to TLS; the host comes from the
                // SmtpHost app setting.
                using (var smtp = new System.Net.Mail.SmtpClient
                {
                    Host = System.Configuration.ConfigurationManager.AppSettings["SmtpHost"],
                    Port = 587,
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(toAddress.Address, frompawd)
                })
                using (var mes = new MailMessage(toAddress, fromAddress)
                {
                    Subject = subject,
                    Body = body
                })
                {
                    smtp.Send(mes);
                }
            }
            catch (Exception)
            {
                // Any failure, from a bad address to a refused connection, becomes a 503 instead
                // of the redirect.
                return new HttpStatusCodeResult(HttpStatusCode.ServiceUnavailable);
            }
            return RedirectToAction("Index");
        }
    }
}
