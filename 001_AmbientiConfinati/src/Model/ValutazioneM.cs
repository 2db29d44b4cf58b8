/*
 * Stores one assessment as an SQLite row: twenty integer answers in four sections (A and B with
 * three each, C with eleven, D with three), plus location, save time, sector, worker details, a
 * score field and a sync flag. The display properties derive a date label and an icon from
 * Precompilata and Synced, so a precompiled study case shows a fixed label and icon whatever its
 * date or sync state. The three constructors differ in where the answers come from: the first two
 * set every answer to -1, while the third copies them from a nested list and marks the row as
 * precompiled and synced.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;

using AmbientiConfinati.Resources.Dizionario;
using AmbientiConfinati.Funcs;
using Dictionary = AmbientiConfinati.Resources.Dizionario.Dictionary;

namespace AmbientiConfinati.Model
{
    public class ValutazioneM
    {
        #region PROPRIETA

        /// <summary>
        /// SQLite assigns this on insert; none of the constructors set it.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        #region CAMPI

        #region SEZ.A

        /// <summary>
        /// -1 is the value the first two constructors give every answer before any answer is set.
        /// </summary>
        public int A1 { get; set; }

        public int A2 { get; set; }

        public int A3 { get; set; }

        #endregion //SEZ.A

        #region SEZ.B

        public int B1 { get; set; }

        public int B2 { get; set; }

        public int B3 { get; set; }

        #endregion //SEZ.B

        #region SEZ.C

        public int C1 { get; set; }

        public int C2 { get; set; }

        public int C3 { get; set; }

        public int C4 { get; set; }

        public int C5 { get; set; }

        public int C6 { get; set; }
        
        public int C7 { get; set; }

        public int C8 { get; set; }

        public int C9 { get; set; }

        public int C10 { get; set; }

        public int C11 { get; set; }

        #endregion //SEZ.C

        #region SEZ.D

        public int D1 { get; set; }

        public int D2 { get; set; }

        public int D3 { get; set; }

        #endregion //SEZ.D

        #endregion //CAMPI

        #region CAMPI AUSILIARI CASO GENERALE

        /// <summary>
        /// Both coordinates start at 0.0, so a row with no position stored reads as latitude and
        /// longitude zero.
        /// </summary>
        public double Latitudine { get; set; }

        public double Longitudine { get; set; }

        /// <summary>
        /// DateTime.MinValue is the default in all constructors; DataSalvataggioString formats it
        /// like any other date unless the row is precompiled.
        /// </summary>
        public DateTime DataSalvataggio { get; set; }

        /// <summary>
        /// Returns the fixed study-case text when Precompilata is 1; otherwise it joins the local
        /// date, the dictionary's At word and the local time with single spaces.
        /// </summary>
        public string DataSalvataggioString
        {
            get
            {
                if (Precompilata == 1)
                    return Dictionary.StandardCase;
                else
                    return Time_utils.FormatDateToLocal(DataSalvataggio) + " " + Dictionary.At + " " + Time_utils.FormatTimeToLocal(DataSalvataggio);
            }
        }

        

        /// <summary>
        /// Picks an image by file name: the study-case icon first, then the synced or not-synced
        /// icon depending on whether Synced equals 1, so any Synced value other than 1 counts as
        /// not synced. It relies on the implicit string-to-ImageSource conversion.
        /// </summary>
        public ImageSource SyncedImg
        {
            get
            {
                if (Precompilata == 1)
                    return "Tb_StudyCase.png";
                else
                {
                    if (Synced == 1)
                        return "Tb_SyncedIco.png";
                    else
                        return "Tb_NotSyncedIco.png";
                }
            }
        }
        #endregion //CAMPI AUSILIARI CASO GENERALE

        #region CAMPI ESTERNI

        /// <summary>
        /// 0 = qualunque
        /// 1 = tetti e coperture
        /// 2 = terziario/direzionale
        /// 3 = navale
        /// 4 = industriale/distribuzione
        /// 5 = edilizia/costruzioni
        /// 6 = agricoltura e agroindustria
        /// 7 = oil gas
        /// </summary>
        public int Settore { get; set; }

        /// <summary>
        /// 0 = No, caso reale;
        /// 1 = si, caso di studio
        /// </summary>
        public int Precompilata { get; set; }

        #endregion //CAMPI ESTERNI

        #region CAMPI "EXTRA-PDF"

        /// <summary>
        /// Starts at 0.0 in every constructor; nothing in this class computes it.
        /// </summary>
        public double Csri { get; set; }

        public string Titolo { get; set; }

        public string Luogo { get; set; }

        public string GeneralDesc { get; set; }

        public string NomeLav { get; set; }

        public string CognomeLav { get; set; }

        public string Ruolo { get; set; }
        
        /// <summary>
        /// anni di esperienza nel settore
        /// </summary>
        public int YExp { get; set; }
        /// <summary>
        /// identificativo univoco generato alla creazione
        /// </summary>
        public string Guid { get; set; }


        /// <summary>
        /// caricamento sul server
        /// </summary>
        public int Synced { get; set; }
        #endregion

        #endregion //PROPRIETA

        #region COSTRUTTORI

        /// <summary>
        /// The parameterless form, usable by SQLite when it builds rows; a new Guid is generated
        /// here on each construction.
        /// </summary>
        public ValutazioneM()
        {
            // This chained assignment sets all twenty answers to -1 in one statement.
            A1 =
            A2 =
            A3 =
            B1 =
            B2 =
            B3 =
            C1 =
            C2 =
            C3 =
            C4 =
            C5 =
            C6 =
            C7 =
            C8 =
            C9 =
            C10 =
            C11 =
            D1 =
            D2 =
            D3 =  -1;

            Precompilata = 0;

            Titolo = "";
            Settore = -1;
            Csri = 0.0;
            Luogo = "";
            Ruolo = "";
            YExp = 0;
            GeneralDesc = "";
            Latitudine = 0.0;
            Longitudine = 0.0;
            // Each instance gets a fresh random GUID string in the default hyphenated format.
            Guid = System.Guid.NewGuid().ToString();
            NomeLav = "";
            CognomeLav = "";

            DataSalvataggio = DateTime.MinValue;
            Synced = 0; //0 = non caricato su web, oppure create/modify

        }

        /// <summary>
        /// COTRUTTORE CASO NORMALE
        /// </summary>
        /// <param name="titolo"></param>
        /// <param name="settore"></param>
        public ValutazioneM(string titolo, int settore)
        {
            A1 =
            A2 =
            A3 =
            B1 =
            B2 =
            B3 =
            C1 =
            C2 =
            C3 =
            C4 =
            C5 =
            C6 =
            C7 =
            C8 =
            C9 =
            C10 =
            C11 =
            D1 =
            D2 =
            D3 = -1;

            Precompilata = 0;
            
            Titolo = titolo;
            Settore = settore;
            Csri = 0.0;
            Luogo = "";
            Ruolo = "";
            YExp = 0;
            GeneralDesc = "";
            Latitudine = 0.0;
            Longitudine = 0.0;
            Guid = System.Guid.NewGuid().ToString();
            NomeLav = "";
            CognomeLav = "";

            DataSalvataggio = DateTime.MinValue;
            Synced = 0;

        }

        /// <summary>
        /// CASO PRECOMPILATO
        /// </summary>
        /// <param name="titolo"></param>
        /// <param name="settore"></param>
        /// <param name="answ"></param>
        public ValutazioneM(string titolo, int settore, List<List<int>> answ)
        {
            // Expects answ to hold at least four inner lists: the lists at indexes 0, 1 and 3 need
            // three entries each, and the list at index 2 needs eleven. Shorter lists throw
            // ArgumentOutOfRangeException, and a null answ throws NullReferenceException.
            A1 =answ[0][0];
            A2 = answ[0][1];
            A3 = answ[0][2];
            B1 = answ[1][0];
            B2 = answ[1][1];
            B3 = answ[1][2];
            C1 = answ[2][0];
            C2 = answ[2][1];
            C3 = answ[2][2];
            C4 = answ[2][3];
            C5 = answ[2][4];
            C6 = answ[2][5];
            C7 = answ[2][6];
            C8 = answ[2][7];
            C9 = answ[2][8];
            C10 = answ[2][9];
            C11 = answ[2][10];
            D1 = answ[3][0];
            D2 = answ[3][1];
            D3 = answ[3][2];

            // Marks the row as a study case, which switches both display properties to their fixed
            // study-case outputs.
            Precompilata = 1;
            
            Titolo = titolo;
            Settore = settore;
            Csri = 0.0;
            Luogo = "";
            Ruolo = "";
            YExp = 0;
            GeneralDesc = "";
            Latitudine = 0.0;
            Longitudine = 0.0;
            Guid = System.Guid.NewGuid().ToString();
            DataSalvataggio = DateTime.MinValue;
            NomeLav = "";
            CognomeLav = "";
            // Starts as synced, unlike the other two constructors, which start at 0.
            Synced = 1;

        }
        #endregion

    }
}
