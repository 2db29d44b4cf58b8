using SQLite;

namespace AmbientiConfinati.Model
{
    /// <summary>
    /// One row per photo attached to a question, linked to it through NumQuest and to a category
    /// through IdCat.
    /// </summary>
    public class FotoM
    {
        /// <summary>
        /// Identificativo
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Nome Foto
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// descrizione della foto
        /// </summary>
        public string Descrizione { get; set; }
        /// <summary>
        /// valore GUID originale
        /// </summary>
        public string GuidVal { get; set; }
        /// <summary>
        /// Categoria foto
        /// </summary>
        public int IdCat { get; set; }
        /// <summary>
        /// domanda a cui appartiene la foto
        /// </summary>
        public int NumQuest { get; set; }
        /// <summary>
        /// syncro su Web
        /// </summary>
        public int Synced { get; set; }

        #region COSTRUTTORI

        public FotoM()
        {
            Name = "";
            Descrizione = "";
            // -1 marks a photo with no category and no question assigned yet.
            IdCat = -1;
            NumQuest = -1;
            GuidVal = "";
            // 0 means not yet uploaded to the web; callers set 1 once the upload has succeeded.
            Synced = 0;
        }
        /// <summary>
        /// Parameter order differs from property order: cat then numq then guid, with descrizione
        /// last; sync defaults to 0, i.e. not synced.
        /// </summary>
        public FotoM(string name, int cat, int numq, string guid, string descrizione, int sync = 0)
        {
            Name = name;
            Descrizione = descrizione;
            GuidVal = guid;
            IdCat = cat;
            NumQuest = numq;
            Synced = sync;
        }

        #endregion
    }

}
