using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

using AmbientiConfinati.Model;

namespace AmbientiConfinati.Funcs
{
    /// <summary>
    /// Builds the requests posted to the web service: one root element, serequest, holding the
    /// act, the credentials and each value as a child element; XElement escapes the values.
    /// </summary>
    public class XmlFuncs
    {
        #region Requests

        /// <summary>
        /// The login acts ("lp", "l", "a"): code is the password on the first login ("lp") and the
        /// app code the service issued on the others; kdev is empty before the first login.
        /// </summary>
        public static string Xml_basic(string user, string code, string act, string kdev, string deviceId)
        {
            return ToText(Request(user, code, act, kdev, deviceId));
        }

        /// <summary>
        /// The sign-up: the account's data, no credentials.
        /// </summary>
        public static string Xml_register(string act, string name, string surname, string company, string taxCode,
                                          string email, string password, string companyCode, string vat)
        {
            return ToText(new XElement("serequest",
                new XElement("act", act),
                new XElement("name", name),
                new XElement("surname", surname),
                new XElement("company", company),
                new XElement("taxcode", taxCode),
                new XElement("email", email),
                new XElement("password", password),
                new XElement("companycode", companyCode),
                new XElement("vat", vat)));
        }

        /// <summary>
        /// The upload of one assessment: under valutazione every field DwnEvals reads back, with
        /// the same names, and each photo's category, question and file (read from local
        /// application data by the photo's Name) as base64. Decimals are written in the current
        /// culture, which culture names, so the service can read them and write them back in
        /// the culture of the device that downloads them.
        /// </summary>
        public static string Xml_upl_eval(string user, string code, string act, string kdev, string deviceId,
                                          ValutazioneM eval, List<FotoM> photos)
        {
            XElement photosElement = new XElement("photos");
            foreach (FotoM photo in photos)
            {
                string path = File_utils.SetFolderPath(File_utils.GetLocalApplicationData(), photo.Name);
                // A photo whose file is gone is left out: an exception here would escape
                // UploadEvals, which calls this outside its try, and the loading page would stay.
                if (File.Exists(path))
                {
                    photosElement.Add(new XElement("photo",
                        new XElement("idcat", photo.IdCat),
                        new XElement("numquest", photo.NumQuest),
                        new XElement("imgString", Convert.ToBase64String(File.ReadAllBytes(path)))));
                }
            }

            XElement request = Request(user, code, act, kdev, deviceId);
            request.Add(new XElement("culture", CultureInfo.CurrentCulture.Name),
                new XElement("valutazione",
                    new XElement("guid", eval.Guid),
                    new XElement("Titolo", eval.Titolo),
                    new XElement("Settore", eval.Settore),
                    new XElement("Luogo", eval.Luogo),
                    new XElement("GeneralDesc", eval.GeneralDesc),
                    new XElement("NomeLav", eval.NomeLav),
                    new XElement("CognomeLav", eval.CognomeLav),
                    new XElement("Ruolo", eval.Ruolo),
                    new XElement("YExp", eval.YExp),
                    new XElement("Latitudine", ToText(eval.Latitudine)),
                    new XElement("Longitudine", ToText(eval.Longitudine)),
                    new XElement("csri", ToText(eval.Csri)),
                    new XElement("DataSalvataggio", ToText(eval.DataSalvataggio)),
                    new XElement("A1", eval.A1),
                    new XElement("A2", eval.A2),
                    new XElement("A3", eval.A3),
                    new XElement("B1", eval.B1),
                    new XElement("B2", eval.B2),
                    new XElement("B3", eval.B3),
                    new XElement("C1", eval.C1),
                    new XElement("C2", eval.C2),
                    new XElement("C3", eval.C3),
                    new XElement("C4", eval.C4),
                    new XElement("C5", eval.C5),
                    new XElement("C6", eval.C6),
                    new XElement("C7", eval.C7),
                    new XElement("C8", eval.C8),
                    new XElement("C9", eval.C9),
                    new XElement("C10", eval.C10),
                    new XElement("C11", eval.C11),
                    new XElement("D1", eval.D1),
                    new XElement("D2", eval.D2),
                    new XElement("D3", eval.D3),
                    photosElement));
            return ToText(request);
        }

        /// <summary>
        /// The download of the account's assessments saved on or after startDate; the culture
        /// tells the service how to write the decimals that DwnEvals reads with Convert.ToDouble.
        /// </summary>
        public static string Xml_dwn_evals(string user, string code, string act, string kdev, string deviceId, DateTime startDate)
        {
            XElement request = Request(user, code, act, kdev, deviceId);
            request.Add(new XElement("culture", CultureInfo.CurrentCulture.Name),
                new XElement("startdate", ToText(startDate)));
            return ToText(request);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The root with the act and the credentials every request of a logged device carries.
        /// </summary>
        private static XElement Request(string user, string code, string act, string kdev, string deviceId)
        {
            return new XElement("serequest",
                new XElement("act", act),
                new XElement("user", user),
                new XElement("code", code),
                new XElement("kdev", kdev),
                new XElement("deviceid", deviceId));
        }

        /// <summary>
        /// Round-trip form in the current culture's notation, the one Convert.ToDouble reads.
        /// </summary>
        private static string ToText(double value)
        {
            return value.ToString("R", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// ISO 8601 without a zone: Convert.ToDateTime reads it back in any culture to the same
        /// ticks and kind (the app keeps UTC times as unspecified ones).
        /// </summary>
        private static string ToText(DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The XML without a declaration; line breaks in the values are written as character
        /// references so they arrive unchanged.
        /// </summary>
        private static string ToText(XElement element)
        {
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize };
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    element.Save(writer);
                }
                return text.ToString();
            }
        }

        #endregion
    }
}
