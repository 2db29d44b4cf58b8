using System;
using System.Collections.Generic;
using System.Linq;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using SQLite;
using Dictionary = AmbientiConfinati.Resources.Dizionario.Dictionary;

namespace AmbientiConfinati.Data
{
    /// <summary>
    /// The app's SQLite store (sqlite-net): assessments, their photos, the account and the
    /// settings. Every query goes through sqlite-net's LINQ, so values always travel as parameters.
    /// </summary>
    public class ManageDB
    {
        private readonly SQLiteConnection database;

        #region COSTRUTTORI

        /// <summary>
        /// Opens (or creates) the database file at path.
        /// </summary>
        public ManageDB(string path)
        {
            database = new SQLiteConnection(path);
        }

        #endregion

        #region INIT

        /// <summary>
        /// Creates the missing tables and, when the stored VERSION_APP differs from this build's
        /// version, stores the case studies and then the version, so a later start of the
        /// same version adds nothing.
        /// </summary>
        public void InitDB()
        {
            database.CreateTable<ValutazioneM>();
            database.CreateTable<FotoM>();
            database.CreateTable<AccountM>();
            database.CreateTable<SettingM>();

            string versionKey = AppConstants.DbSettingKeys[(int)EnumDbSettings.VERSION_APP];
            string version = typeof(App).Assembly.GetName().Version.ToString();
            if (GetSettingValue(versionKey) != version)
            {
                // A new version replaces the stored case studies. EvalFuncs stores through
                // App.Database, so InitDB is meant to run on that store.
                GetValutazioniFilter("", 1).ForEach(DeleteValutazione);
                foreach (var caseStudy in AppConstants.CaseStudies)
                {
                    EvalFuncs.AddPrecompiledEval(Dictionary.ResourceManager.GetString(caseStudy.Title, Dictionary.Culture),
                                                 caseStudy.Settore, caseStudy.Answers);
                }
                UpdateSetting(new SettingM(versionKey, version));
            }
        }

        #endregion

        #region SETTINGS

        /// <summary>
        /// The stored value of a setting, or null when it was never set.
        /// </summary>
        public string GetSettingValue(string key)
        {
            return database.Find<SettingM>(key)?.Value;
        }

        /// <summary>
        /// Inserts the setting, or replaces the row with the same key.
        /// </summary>
        public void UpdateSetting(SettingM setting)
        {
            database.InsertOrReplace(setting);
        }

        #endregion

        #region VALUTAZIONI

        /// <summary>
        /// Inserts an assessment whose Id is 0 (sqlite-net then sets its new Id), updates any other,
        /// and returns the Id.
        /// </summary>
        public int InsertValutazione(ValutazioneM eval)
        {
            if (eval.Id == 0)
                database.Insert(eval);
            else
                database.Update(eval);
            return eval.Id;
        }

        /// <summary>
        /// The assessment with that Id, or a new one with Id 0 when there is none (callers test
        /// Id > 0).
        /// </summary>
        public ValutazioneM GetValutazione(int id)
        {
            return database.Find<ValutazioneM>(id) ?? new ValutazioneM() { Id = 0 };
        }

        /// <summary>
        /// The assessment with that Guid, or null when there is none.
        /// </summary>
        public ValutazioneM GetValutazioneByGuid(string guid)
        {
            return database.Table<ValutazioneM>().Where(v => v.Guid == guid).FirstOrDefault();
        }

        /// <summary>
        /// Assessments with Precompilata == tp whose title contains text whatever its case, newest
        /// save first. The title test runs here rather than in SQL, because SQLite's LIKE and
        /// lower() ignore case only for ASCII letters and titles may hold accented ones.
        /// </summary>
        public List<ValutazioneM> GetValutazioniFilter(string text, int tp)
        {
            return database.Table<ValutazioneM>()
                           .Where(v => v.Precompilata == tp)
                           .OrderByDescending(v => v.DataSalvataggio)
                           .AsEnumerable()
                           .Where(v => v.Titolo.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                           .ToList();
        }

        /// <summary>
        /// Real assessments saved at least once (DataSalvataggio set) and not yet uploaded: the
        /// ones Home offers to send.
        /// </summary>
        public List<ValutazioneM> GetNotSyncedEvals()
        {
            return database.Table<ValutazioneM>()
                           .Where(v => v.Precompilata == 0 && v.Synced == 0 && v.DataSalvataggio != DateTime.MinValue)
                           .ToList();
        }

        /// <summary>
        /// Deletes the assessment's row only; its photos are removed by EvalFuncs.DeleteEval.
        /// </summary>
        public void DeleteValutazione(ValutazioneM eval)
        {
            database.Delete(eval);
        }

        #endregion

        #region FOTO

        /// <summary>
        /// The photos of an assessment: of category cat, or of every category when cat is -1
        /// (FileDestinations.Internal).
        /// </summary>
        public List<FotoM> GetPhotosEval(string guid, int cat = -1)
        {
            if (cat == -1)
                return database.Table<FotoM>().Where(f => f.GuidVal == guid).ToList();
            return GetPhotosCat(guid, cat);
        }

        /// <summary>
        /// The photos of one category of an assessment.
        /// </summary>
        public List<FotoM> GetPhotosCat(string guid, int cat)
        {
            return database.Table<FotoM>().Where(f => f.GuidVal == guid && f.IdCat == cat).ToList();
        }

        public void InsertFoto(FotoM foto)
        {
            database.Insert(foto);
        }

        /// <summary>
        /// Deletes the photo's row only; the caller deletes its file.
        /// </summary>
        public void DeleteFoto(FotoM foto)
        {
            database.Delete(foto);
        }

        #endregion

        #region ACCOUNT

        /// <summary>
        /// Stores the account, replacing the row with the same email.
        /// </summary>
        public void InsertAccount(AccountM account)
        {
            database.InsertOrReplace(account);
        }

        /// <summary>
        /// The stored account, or null when none is (logged out or demo mode).
        /// </summary>
        public AccountM GetAccount()
        {
            return database.Table<AccountM>().FirstOrDefault();
        }

        public void UpdateAccount(AccountM account)
        {
            database.Update(account);
        }

        /// <summary>
        /// Forgets every stored account (logout).
        /// </summary>
        public void DeleteAccounts()
        {
            database.DeleteAll<AccountM>();
        }

        #endregion
    }
}
