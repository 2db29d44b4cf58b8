/*
 * Runs the loading screen's work against the remote API: checking a login, uploading local
 * evaluations with their photos, and downloading evaluations saved since a date into the local
 * database. Each API method first calls CanCallAPI, which succeeds only for a logged-in account
 * and copies that account's email, app code and device key into private properties. The XML
 * request builders then use those properties together with the device id. Replies are XML whose
 * /seanswer/errvalue holds 0 on success, and results come back as strings that start with "1" or
 * "0". SwitchErrorAsync turns negative error codes into popups, and ShowToastMsg shows localized,
 * colour-coded toasts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Forms;

using ZXing.Net.Mobile.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

using AmbientiConfinati.Funcs;
using AmbientiConfinati.Data;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using AmbientiConfinati.Model;
using Plugin.DeviceInfo;
using AmbientiConfinati.Views;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Interfaces;
using AmbientiConfinati.Resources;
using Dizionario = AmbientiConfinati.Resources.Dizionario;

namespace AmbientiConfinati.ViewModel
{
    public class LoadingPageVM : AbstractViewModel
    {
        public String Title
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the constructor, from the localized resource chosen by the constructor's
        /// mode argument.
        /// </summary>
        public String LoadingTxt
        {
            get;
            set;
        }
        /// <summary>
        /// Filled from the stored account's Email by GetNeededInfos, not from a login form; it is
        /// stale until CanCallAPI has run.
        /// </summary>
        private String Username
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the account's CodiceApp, loaded by GetNeededInfos and sent with every request.
        /// </summary>
        private String Codice
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the account's KeyDevice; CanLogin can overwrite the stored value, and the next
        /// CanCallAPI picks up the new one.
        /// </summary>
        private String Keydevice
        {
            get;
            set;
        }
        /// <summary>
        /// The choice argument selects the loading text: "u" gives the Uploading resource, "d"
        /// gives Downloading, and null, the default empty string or any other value gives Loading.
        /// </summary>
        public LoadingPageVM(String choice="")
        {
            if(choice!=null)
            {
                switch(choice)
                {
                    case "u":
                        LoadingTxt = Dizionario.Dictionary.ResourceManager.GetString("Uploading", Dizionario.Dictionary.Culture);
                        break;
                    case "d":
                        LoadingTxt = Dizionario.Dictionary.ResourceManager.GetString("Downloading", Dizionario.Dictionary.Culture);
                        break;
                    default:
                        LoadingTxt = Dizionario.Dictionary.ResourceManager.GetString("Loading", Dizionario.Dictionary.Culture);
                        break;
                }
            }
            else
            {
                LoadingTxt = Dizionario.Dictionary.ResourceManager.GetString("Loading", Dizionario.Dictionary.Culture);
            }
            
        }
        /// <summary>
        /// Returns true at once when the API can be called and only turns false when the reply
        /// carries a non-zero errvalue. An empty reply, a reply starting with '0', a missing
        /// errvalue node or any exception all leave the result true.
        /// </summary>
        public async Task<bool> CanLogin()
        {
            bool canLogin = false;
            if(CanCallAPI())
            {
                canLogin = true;
                try
                {
                    // The action code "l" is passed with the credentials loaded by CanCallAPI and
                    // the device id.
                    String responseToCheckLogin = await Web_utils.API_Request(XmlFuncs.Xml_basic(Username, Codice, "l", Keydevice, CrossDeviceInfo.Current.Id));
                    // A reply whose first character is '0' is not parsed as XML; it counts neither
                    // as success nor as failure here.
                    if (!String.IsNullOrEmpty(responseToCheckLogin) && responseToCheckLogin[0] != '0')
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(responseToCheckLogin);

                        XmlNode err = xmlDoc.SelectSingleNode("/seanswer/errvalue");

                        String error = err.InnerText;
                        // An empty errvalue skips both branches, so the account is left unchanged
                        // and canLogin stays true.
                        if (!String.IsNullOrEmpty(error))
                        {
                            if (Convert.ToInt32(error) == 0)
                            {
                                // On success the stored account is refreshed from the reply's
                                // result node: kdev, dname, capp and rsoc become KeyDevice, NameD,
                                // CodiceApp and RagioneSociale. Later requests therefore use the
                                // device key the server just issued.
                                AccountM account = App.Database.GetAccount();

                                account.KeyDevice = (xmlDoc.SelectSingleNode("/seanswer/result/kdev")).InnerText;
                                account.NameD = (xmlDoc.SelectSingleNode("/seanswer/result/dname")).InnerText;
                                account.CodiceApp = (xmlDoc.SelectSingleNode("/seanswer/result/capp")).InnerText;
                                account.RagioneSociale = (xmlDoc.SelectSingleNode("/seanswer/result/rsoc")).InnerText;

                                App.Database.UpdateAccount(account);
                            }
                            else
                            {
                                canLogin = false;
                            }
                        }


                    }


                }
                catch (Exception ex)
                {

                }
            }
            return canLogin;
        }

        /// <summary>
        /// Sends each evaluation in its own request and returns the outcome of the last one only.
        /// For example, with three evaluations where the first two succeed and the third fails, the
        /// result is "0 EvalNotSent". A null or empty list short-circuits before CanCallAPI, so no
        /// credentials are loaded and no request is made.
        /// </summary>
        public async Task<String> UploadEvals(List<ValutazioneM> evals)
        {
            String result = "0 EvalNotSent";
            if (evals != null && evals.Count>0 && CanCallAPI())
            {
                foreach (ValutazioneM eval in evals)
                {
                    // Resetting here is what makes the returned string reflect only the final
                    // evaluation rather than any earlier success.
                    result = "0 EvalNotSent";
                    // Only photos stored at the Internal destination and linked to this
                    // evaluation's Guid go into the upload payload.
                    List<FotoM> photos = App.Database.GetPhotosEval(eval.Guid, FileDestinations.Internal);

                    String responseToSendNewEvals = await Web_utils.API_Request(XmlFuncs.Xml_upl_eval(Username, Codice, AppConstants.UplAct, Keydevice, CrossDeviceInfo.Current.Id, eval, photos));

                    if (!String.IsNullOrEmpty(responseToSendNewEvals) && responseToSendNewEvals[0] != '0')
                    {
                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(responseToSendNewEvals);

                            XmlNode err = xmlDoc.SelectSingleNode("/seanswer/errvalue");

                            String error = err.InnerText;
                            if (!String.IsNullOrEmpty(error))
                            {
                                // On errvalue 0 the evaluation is marked Synced = 1 and saved
                                // again through InsertValutazione. Other values, parse errors and
                                // exceptions leave it unsynced with no retry in this loop.
                                if (Convert.ToInt32(error) == 0)
                                {
                                    eval.Synced = 1;
                                    App.Database.InsertValutazione(eval);
                                    result = "1 EvalSent";
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// Fetches every evaluation from dataInizio on and stores those whose guid is not already
        /// local, writing their photos as JPEG files. Storage permission is awaited before
        /// CanCallAPI is checked, so the request runs even for a logged-out account. It returns "1
        /// EvalSynced" once the reply's errvalue is 0, even if every single evaluation then fails
        /// to parse.
        /// </summary>
        public async Task<String> DwnEvals(DateTime dataInizio)
        {
            String result = "0 EvalNotDwn";
            PermissionStatus storageStatus = await DeviceFuncs.GetPermission(Permission.Storage);
            if (CanCallAPI() && storageStatus == PermissionStatus.Granted)
            {
                String responseToDwnEvals = await Web_utils.API_Request(XmlFuncs.Xml_dwn_evals(Username, Codice, AppConstants.DwnAct, Keydevice, CrossDeviceInfo.Current.Id, dataInizio));

                if (!String.IsNullOrEmpty(responseToDwnEvals) && responseToDwnEvals[0] != '0')
                {
                    try
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(responseToDwnEvals);

                        XmlNode err = xmlDoc.SelectSingleNode("/seanswer/errvalue");

                        String error = err.InnerText;
                        if (!String.IsNullOrEmpty(error))
                        {
                            if (Convert.ToInt32(error) == 0)
                            {
                                // If the valutazioni node is missing, SelectSingleNode returns
                                // null and the resulting exception is caught below, giving "0
                                // EvalNotDwn".
                                XmlNodeList evals = xmlDoc.SelectSingleNode("/seanswer/result/valutazioni").SelectNodes("valutazione");
                                foreach (XmlNode eval in evals)
                                {
                                    //prima controllo se questa eval non ce l'ho già in locale
                                    try
                                    {
                                        // Deduplicates by guid: an evaluation already in the local
                                        // database is skipped entirely, photos included, so
                                        // downloading the same range twice adds nothing.
                                        ValutazioneM valE = App.Database.GetValutazioneByGuid(eval.SelectSingleNode("guid").InnerText);
                                        if (valE == null)
                                        {
                                            // Every listed child element must be present, because
                                            // a missing node throws on InnerText. The numeric
                                            // fields are parsed with Convert, so a bad value also
                                            // throws. Either failure drops this evaluation only.
                                            // Synced = 1 marks it as already matching the server.
                                            ValutazioneM valInsert = new ValutazioneM(eval.SelectSingleNode("Titolo").InnerText, Convert.ToInt32(eval.SelectSingleNode("Settore").InnerText))
                                            {
                                                Luogo = eval.SelectSingleNode("Luogo").InnerText,
                                                GeneralDesc = eval.SelectSingleNode("GeneralDesc").InnerText,
                                                NomeLav = eval.SelectSingleNode("NomeLav").InnerText,
                                                CognomeLav = eval.SelectSingleNode("CognomeLav").InnerText,
                                                Ruolo = eval.SelectSingleNode("Ruolo").InnerText,
                                                YExp = Convert.ToInt32(eval.SelectSingleNode("YExp").InnerText),
                                                Latitudine = Convert.ToDouble(eval.SelectSingleNode("Latitudine").InnerText),
                                                Longitudine = Convert.ToDouble(eval.SelectSingleNode("Longitudine").InnerText),
                                                Csri = Convert.ToDouble(eval.SelectSingleNode("csri").InnerText),
                                                DataSalvataggio = Convert.ToDateTime(eval.SelectSingleNode("DataSalvataggio").InnerText),
                                                Guid = eval.SelectSingleNode("guid").InnerText,
                                                A1 = Convert.ToInt32(eval.SelectSingleNode("A1").InnerText),
                                                A2 = Convert.ToInt32(eval.SelectSingleNode("A2").InnerText),
                                                A3 = Convert.ToInt32(eval.SelectSingleNode("A3").InnerText),
                                                B1 = Convert.ToInt32(eval.SelectSingleNode("B1").InnerText),
                                                B2 = Convert.ToInt32(eval.SelectSingleNode("B2").InnerText),
                                                B3 = Convert.ToInt32(eval.SelectSingleNode("B3").InnerText),
                                                C1 = Convert.ToInt32(eval.SelectSingleNode("C1").InnerText),
                                                C2 = Convert.ToInt32(eval.SelectSingleNode("C2").InnerText),
                                                C3 = Convert.ToInt32(eval.SelectSingleNode("C3").InnerText),
                                                C4 = Convert.ToInt32(eval.SelectSingleNode("C4").InnerText),
                                                C5 = Convert.ToInt32(eval.SelectSingleNode("C5").InnerText),
                                                C6 = Convert.ToInt32(eval.SelectSingleNode("C6").InnerText),
                                                C7 = Convert.ToInt32(eval.SelectSingleNode("C7").InnerText),
                                                C8 = Convert.ToInt32(eval.SelectSingleNode("C8").InnerText),
                                                C9 = Convert.ToInt32(eval.SelectSingleNode("C9").InnerText),
                                                C10 = Convert.ToInt32(eval.SelectSingleNode("C10").InnerText),
                                                C11 = Convert.ToInt32(eval.SelectSingleNode("C11").InnerText),
                                                D1 = Convert.ToInt32(eval.SelectSingleNode("D1").InnerText),
                                                D2 = Convert.ToInt32(eval.SelectSingleNode("D2").InnerText),
                                                D3 = Convert.ToInt32(eval.SelectSingleNode("D3").InnerText),
                                                Synced = 1
                                            };

                                            

                                            XmlNodeList photos = eval.SelectSingleNode("photos").SelectNodes("photo");
                                            foreach (XmlNode photo in photos)
                                            {
                                                // Each photo gets a fresh unique .jpg name under
                                                // local application data, so server file names are
                                                // never reused.
                                                String filename = File_utils.GetUniqueFname(".jpg");
                                                String filepath = File_utils.SetFolderPath(File_utils.GetLocalApplicationData(),filename);

                                                // The picture record links to the evaluation through
                                                // its guid and carries the category id and question
                                                // number from idcat and numquest.
                                                FotoM picToInsert = new FotoM(filename, Convert.ToInt32(photo.SelectSingleNode("idcat").InnerText), Convert.ToInt32(photo.SelectSingleNode("numquest").InnerText), eval.SelectSingleNode("guid").InnerText, "", 1);

                                                // imgString holds base64 image bytes; invalid base64
                                                // throws and abandons this evaluation.
                                                Byte[] imgData = Convert.FromBase64String(photo.SelectSingleNode("imgString").InnerText);

                                                // The file is written before its database row is
                                                // inserted, and all photos are stored before the
                                                // evaluation row itself.
                                                File.WriteAllBytes(filepath, imgData);
                                                App.Database.InsertFoto(picToInsert);
                                            }
                                            // The evaluation row is inserted last, so an
                                            // evaluation whose photos all stored without error is
                                            // the only kind that ends up in the database.
                                            App.Database.InsertValutazione(valInsert);
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        //non riesco a parsare nulla da questa val
                                    }
                                    
                                }
                                // Reached whenever errvalue is 0, since failures of individual
                                // evaluations are swallowed by the inner catch.
                                result = "1 EvalSynced";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result = "0 EvalNotDwn";
                    }


                }
            }
            return result;
        }

        /// <summary>
        /// Shows a LoginError popup for the codes "-1" to "-7", each with its own message resource
        /// key. Null or any other code shows nothing. The returned string is "0 EvalNotSent" in
        /// every case.
        /// </summary>
        public async Task<String> SwitchErrorAsync(String errore)
        {
            String result = "0 EvalNotSent";
            if(errore!=null)
            {
                switch(errore)
                {
                    case "-1":
                        // The last argument is a resource key for the message; for example "-2"
                        // shows ErrorLoginPass.
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError, null,-1,"","ErrorLoginUser"));
                        break;
                    case "-2":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError,null, -1,"","ErrorLoginPass"));
                        break;
                    case "-3":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError,null, -1, "", "ErrorLoginDis"));
                        break;
                    case "-4":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError, null,-1, "", "ErrorMalformedXml"));
                        break;
                    case "-5":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError, null, -1, "", "ErrorDeviceDis"));
                        break;
                    case "-6":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError, null, -1, "", "ErrorLoginConf"));
                        break;
                    case "-7":
                        await Navigation.PushPopupAsync(new Popup(EnumPopups.LoginError, null, -1, "", "ErrorLogin"));
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// msg is a resource key, not display text: it is looked up in the current culture's
        /// dictionary before the toast is built.
        /// </summary>
        public void ShowToastMsg(String msg, String type = "info")
        {
            Color toColor;
            ToastConfig toast = new ToastConfig(AmbientiConfinati.Resources.Dizionario.Dictionary.ResourceManager.GetString(msg, AmbientiConfinati.Resources.Dizionario.Dictionary.Culture));
            // The toast stays visible for 3000 milliseconds.
            toast.SetDuration(3000);
            // "success" gives green and "error" gives IndianRed. "info" and every unrecognised
            // type share the same dark blue, RGB(40, 53, 147).
            switch(type)
            {
                case "success":
                    toColor = Color.Green;
                    break;
                case "error":
                    toColor = Color.IndianRed;
                    break;
                case "info":
                    toColor = Color.FromRgb(40, 53, 147);
                    break;
                default:
                    toColor = Color.FromRgb(40, 53, 147);
                    break;
            }

            toast.SetBackgroundColor(toColor);
            Dialogs.Toast(toast);
        }

        /// <summary>
        /// Gate used by all three API methods. When the account is logged in it also reloads
        /// Username, Codice and Keydevice, so each request uses the latest stored values.
        /// </summary>
        private bool CanCallAPI()
        {
            if (LoginFuncs.IsLoggedAccount())
            {
                GetNeededInfos();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the single stored account and copies its Email, CodiceApp and KeyDevice into the
        /// private properties used to build requests.
        /// </summary>
        private void GetNeededInfos()
        {
            AccountM acc = App.Database.GetAccount();

            this.Username = acc.Email;
            this.Codice = acc.CodiceApp;
            this.Keydevice = acc.KeyDevice;

        }
    }
}
