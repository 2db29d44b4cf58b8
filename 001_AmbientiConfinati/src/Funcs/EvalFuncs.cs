/*
 * Turns an evaluation's stored answers into localized critical-issue texts, suggested remedies, a
 * numeric CSRI score and a matching risk colour or home-screen message. It also saves, creates and
 * deletes evaluations through App.Database. GetAnswFromEval is the hub: most methods first copy
 * the evaluation's fields into nested lists indexed [category][question], where 1 means yes, 0
 * means no and -1 marks no answer. UpdateAnsw goes the opposite way, writing such lists back and
 * persisting them. The score from CSRI_Calc is banded by GetCSRI_Color, and GetCSRI_Eval bands the
 * stored Csri with the same thresholds.
 */
using System;
using System.Collections.Generic;
using AmbientiConfinati.Data;
using AmbientiConfinati.Resources.Dizionario;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace AmbientiConfinati.Funcs
{
    public class EvalFuncs
    {
        /// <summary>
        /// Builds the critical-issue text for one category (0 to 3). If any checked question is
        /// answered 1, the text starts with the category heading and then adds one "- " item per
        /// yes answer, each piece followed by a blank line. The result is empty when firstStart is
        /// true, when the category is unknown, or when the list length differs from the
        /// AppConstants count. Example: category 0 with answers {1, 0, 1} gives the Acrit heading,
        /// then the A1crit and A3crit items.
        /// </summary>
        public static string CheckDanger(int cat, Model.ValutazioneM eval, bool firstStart = false)
        {
            var answers = GetAnswFromEval(eval);
            string caseError = "";
            if (!firstStart)
            {
                // answers[cat] is read only inside a matching case, so a category outside 0 to 3
                // returns an empty string instead of indexing past the list.
                switch (cat)
                {
                    case 0:
                        // The length guard keeps the fixed indexes below in range; GetAnswFromEval
                        // builds this list with 3 entries.
                        if (answers[cat].Count == AppConstants.n_dom_a)
                        {
                            if (answers[cat][0] == 1 || answers[cat][1] == 1 || answers[cat][2] == 1)
                            {
                                caseError = caseError + Dictionary.ResourceManager.GetString("Acrit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][0] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("A1crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("A2crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("A3crit", Dictionary.Culture) + "\n\n";
                            }
                        }
                    break;
                    case 1:
                        if (answers[cat].Count == AppConstants.n_dom_b)
                        {
                            if (answers[cat][0] == 1 || answers[cat][1] == 1 || answers[cat][2] == 1)
                            {
                                caseError = caseError + Dictionary.ResourceManager.GetString("Bcrit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][0] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("B1crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("B2crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("B3crit", Dictionary.Culture) + "\n\n";
                            }
                        }
                    break;
                    case 2:
                        if (answers[cat].Count == AppConstants.n_dom_c)
                        {
                            // Category 2 has 11 questions, so the heading appears if any of
                            // indexes 0 to 10 is 1.
                            if (answers[cat][0] == 1 || answers[cat][1] == 1 || answers[cat][2] == 1 || answers[cat][3] == 1 || answers[cat][4] == 1 || answers[cat][5] == 1 || answers[cat][6] == 1 || answers[cat][7] == 1 || answers[cat][8] == 1 || answers[cat][9] == 1 || answers[cat][10] == 1)
                            {
                                caseError = caseError + Dictionary.ResourceManager.GetString("Ccrit", Dictionary.Culture) + "\n\n";
                            }

                            if (answers[cat][0] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C1crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C2crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C3crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][3] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C4crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][4] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C5crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][5] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C6crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][6] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C7crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][7] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C8crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][8] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C9crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][9] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C10crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][10] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("C11crit", Dictionary.Culture) + "\n\n";
                            }
                        }
                    break;
                    case 3:
                        if (answers[cat].Count == AppConstants.n_dom_d)
                        {
                            if (answers[cat][0] == 1 || answers[cat][1] == 1 || answers[cat][2] == 1)
                            {
                                caseError = caseError + Dictionary.ResourceManager.GetString("Dcrit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][0] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("D1crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("D2crit", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseError = caseError + "- " + Dictionary.ResourceManager.GetString("D3crit", Dictionary.Culture) + "\n\n";
                            }
                        }
                    break;
                    
                }
            }
            return caseError;
        }

        /// <summary>
        /// Follows the same steps as CheckDanger but collects remedy texts (the "sol" keys) and
        /// adds no heading. Question 1 of category 1 and question 3 of category 2 also append the
        /// WarnPickUp item right after their own remedy. Since one call covers one category,
        /// WarnPickUp appears at most once per result.
        /// </summary>
        public static string GetWarnings(int cat, Model.ValutazioneM eval, bool firstStart = false)
        {
           var answers = GetAnswFromEval(eval);
            string caseWarnings = "";
            if (!firstStart)
            {
                switch (cat)
                {
                    case 0:
                        if (answers[cat].Count == AppConstants.n_dom_a)
                        {
                            if (answers[cat][0] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("A1sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("A2sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("A3sol", Dictionary.Culture) + "\n\n";
                            }
                        }
                        break;
                    case 1:
                        if (answers[cat].Count == AppConstants.n_dom_b)
                        {
                            if (answers[cat][0] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("B1sol", Dictionary.Culture) + "\n\n";
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("WarnPickUp", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("B2sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("B3sol", Dictionary.Culture) + "\n\n";
                            }
                        }
                        break;
                    case 2:
                        if (answers[cat].Count == AppConstants.n_dom_c)
                        {
                            if (answers[cat][0] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C1sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C2sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C3sol", Dictionary.Culture) + "\n\n";
                                // WarnPickUp follows the C3 remedy, the same pairing used for B1
                                // in category 1.
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("WarnPickUp", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][3] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C4sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][4] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C5sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][5] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C6sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][6] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C7sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][7] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C8sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][8] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C9sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][9] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C10sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][10] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("C11sol", Dictionary.Culture) + "\n\n";
                            }
                        }
                        break;
                    case 3:
                        if (answers[cat].Count == AppConstants.n_dom_d)
                        {
                            if (answers[cat][0] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("D1sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][1] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("D2sol", Dictionary.Culture) + "\n\n";
                            }
                            if (answers[cat][2] == 1)
                            {
                                caseWarnings = caseWarnings + "- " + Dictionary.ResourceManager.GetString("D3sol", Dictionary.Culture) + "\n\n";
                            }
                        }
                        break;
                    
                }
            }
            return caseWarnings;
        }

        /// <summary>
        /// Controlla che una risposta abbia tutti i domande risposte SI o NO
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <param name="eval"></param>
        public static bool CheckAnsws(int i,int j, Model.ValutazioneM eval)
        {
            // Checks the first j answers of category i, each of which must be exactly 0 or 1. The
            // loop stops at the first other value and returns false. A j of 0 also returns false,
            // because the flag starts false and the loop never runs. A j beyond the category's
            // size throws an index error. Example: category 0 holding {1, 0, -1} gives true for j
            // = 2 and false for j = 3.
            var answers = GetAnswFromEval(eval);
            bool correctAnsw = false;
            for (int k = 0; k < j; k++)
            {
                if (answers[i][k] == 0 || answers[i][k] == 1) 
                {
                    correctAnsw = true;
                }
                else
                {
                    correctAnsw = false;
                    break;
                }
            }
            return correctAnsw;
        }
        
        /// <summary>
        /// Effettua i calcoli del CSRI in base alle risposte fornite
        /// </summary>
        /// <param name="eval"></param>
        /// <returns>CSRI</returns>
        public static double CSRI_Calc(Model.ValutazioneM eval)
        {
            // The score is a weighted sum per category. Each yes answer adds 1.1 to its category
            // sum if it is the category's first question and 0.3 otherwise. The four sums are then
            // multiplied by 1.8 for A, 3 for B, 2 for C and 5 for D.
            var answ = GetAnswFromEval(eval);
            // A_Def and A_Pr are the per-answer weights for all four categories; B_Def, C_Def,
            // C_Pr and D_Def are the per-category multipliers used in the final sum.
            double A_Def = 1.1;
            double A_Pr = 0.3;
            double B_Def = 1.8;
            double C_Def = 3;
            double C_Pr = 2;
            double D_Def = 5;
            double A_sum = 0;
            double B_sum = 0;
            double C_sum = 0;
            double D_sum = 0;
            double C_DefAggr;
            double C_DefAggr1;
            double C_DefAggr2;
            
            // answ comes from GetAnswFromEval with four lists of sizes 3, 3, 11 and 3, so i
            // selects the category and j the question, with j == 0 being the first question.
            for (int i = 0; i < answ.Count; i++)
            {
                for (int j = 0; j < answ[i].Count; j++)
                {
                    // Only an exact 1 counts here; 0, -1 or any other value adds nothing.
                    if (answ[i][j] == 1)
                    {
                        if (i == 0)
                        {
                            if (j == 0) A_sum = A_sum + A_Def;
                            else A_sum = A_sum + A_Pr;
                        }
                        if (i == 1)
                        {
                            if (j == 0) B_sum = B_sum + A_Def;
                            else B_sum = B_sum + A_Pr;
                        }
                        if (i == 2)
                        {
                            if (j == 0) C_sum = C_sum + A_Def;
                            else C_sum = C_sum + A_Pr;
                        }
                        if (i == 3)
                        {
                            if (j == 0) D_sum = D_sum + A_Def;
                            else D_sum = D_sum + A_Pr;
                        }
                    }
                }
            }

            // C_DefAggr1 gates the whole C term. It is 1 only if one of C1, C2, C3, C5, C6, C7 or
            // C10 is yes. Yes answers limited to C4, C8, C9 or C11 still raise C_sum but add
            // nothing to the score.
            if (answ[2][0] == 1 || answ[2][1] == 1 || answ[2][2] == 1 || answ[2][4] == 1 ||
                answ[2][5] == 1 || answ[2][6] == 1 || answ[2][9] == 1)
            {
                C_DefAggr1 = 1;
            }
            else
            {
                C_DefAggr1 = 0;
            }

            // C_DefAggr2 is 1 whenever any D answer is yes. D_sum is nonzero only in that same
            // case, so this factor leaves the D term unchanged.
            if (answ[3][0] == 1 || answ[3][1] == 1 || answ[3][2] == 1)
            {
                C_DefAggr2 = 1;
            }
            else
            {
                C_DefAggr2 = 0;
            }
            
            // When C1 is answered no (exactly 0, not -1) and another gating C question is yes,
            // C_sum also receives the first-question weight 1.1, as though C1 were yes. An
            // unanswered C1 skips this.
            if (answ[2][0] == 0)
            {
                if (answ[2][1] == 1 || answ[2][2] == 1 || answ[2][4] == 1 ||
                    answ[2][5] == 1 || answ[2][6] == 1 || answ[2][9] == 1)
                {
                    C_sum = C_sum + A_Def;
                }
            }

            // The same rule applies to category D: D1 answered 0 with D2 or D3 yes adds 1.1 to
            // D_sum.
            if (answ[3][0] == 0)
            {
                if (answ[3][1] == 1 || answ[3][2] == 1)
                {
                    D_sum = D_sum + A_Def;
                }
            }
            
            // Worked example. A {1,0,1}: A_sum is 1.4, times 1.8 = 2.52. B {0,1,0}: 0.3, times 3 =
            // 0.9. C with C1 no and only C2 yes: 0.3 plus the 1.1 from the C1-no rule = 1.4, gated
            // by 1, times 2 = 2.8. D all no: 0. The total is about 6.22.
            C_DefAggr = B_Def * A_sum + C_Def * B_sum + C_Pr * C_sum * C_DefAggr1 + D_Def * D_sum * C_DefAggr2;

            // Every weight is positive, so the sum is never negative. A return of -1 therefore
            // means the sum exceeded AppConstants.CSRI_max, and -1 falls outside every band of
            // GetCSRI_Color and GetCSRI_Eval, which then return an empty string.
            if (C_DefAggr <= AppConstants.CSRI_max && C_DefAggr >= 0)
            {
                return C_DefAggr;
            }

            return -1;
        }

        public static string CategoriaFromIntToString(int cat)
        {
            // Maps 0 to 3 to the localized category name whose resource key sits at that index of
            // AppConstants.CatQuestions; any other number yields an empty string.
            switch (cat.ToString())
                    {
                        case "0":
                            return Dictionary.ResourceManager.GetString(AppConstants.CatQuestions[0], Dictionary.Culture);
                        case "1":
                            return Dictionary.ResourceManager.GetString(AppConstants.CatQuestions[1], Dictionary.Culture);
                        case "2":
                            return Dictionary.ResourceManager.GetString(AppConstants.CatQuestions[2], Dictionary.Culture);
                        case "3":
                            return Dictionary.ResourceManager.GetString(AppConstants.CatQuestions[3], Dictionary.Culture);
                    }

                    return "";
        }
        
        /// <summary>
        /// Imposta un colore di sfondo in base al csri risultante
        /// </summary>
        public static string GetCSRI_Color(double val)
        {
            // The bands are: exactly 0; above 0 and below 3; 3 up to 8; 8 up to 15; and 15 to 25
            // inclusive. Negative values such as the -1 from CSRI_Calc, values above 25 and NaN
            // match no band and return an empty string. Example: 6.22 returns MediumRisk.
            if (val == 0)//NESSUN RISCHIO
            {
                return AppConstants.NoRisk;
            }
            if (val > 0 && val < 3)//RISCHIO BASSO
            {
                return AppConstants.LowRisk;
            }
            if (val >= 3 && val < 8)//AREA GIALLA: RISCHIO MEDIO
            {
                return AppConstants.MediumRisk;
            }
            if (val >= 8 && val < 15)//AREA ROSSA: RISCHIO ALTO
            {
                return AppConstants.HighRisk;
            }
            if (val >= 15 && val <= 25) //AREA NERA: RISCHIO ELEVATO
            {
                return AppConstants.OverHighRisk;
            }

            return "";
        }
        
        /// <summary>
        /// Stringa da mostrare nella home relativamente all'ultima valutazione
        /// </summary>
        public static string GetCSRI_Eval(Model.ValutazioneM eval)
        {
            // An evaluation with Precompilata equal to 0 that is viewed without a logged-in
            // account gets the not-logged message instead of a score text, whatever its Csri.
            if (eval.Precompilata == 0 && !LoginFuncs.IsLoggedAccount())
            {
                return Dictionary.ResourceManager.GetString("NotLoggedEval", Dictionary.Culture);
            }
            
            var csri = eval.Csri;
            // Each band maps to a resource key: csri0 for exactly 0, csri3 below 3, csri8 below 8,
            // csri15 below 15 and csri25 up to 25. A Csri outside 0 to 25, such as -1, returns an
            // empty string.
            if (csri == 0)//NESSUN RISCHIO
            {
                return Dictionary.ResourceManager.GetString("csri0", Dictionary.Culture);
            }

            if (csri > 0 && csri < 3)//RISCHIO BASSO
            {
                return Dictionary.ResourceManager.GetString("csri3", Dictionary.Culture);
            }

            if (csri >= 3 && csri < 8)//RISCHIO MEDIO
            {
                return Dictionary.ResourceManager.GetString("csri8", Dictionary.Culture);
            }

            if (csri >= 8 && csri < 15)//RISCHIO ALTO
            {
                return Dictionary.ResourceManager.GetString("csri15", Dictionary.Culture);
            }

            if (csri >= 15 && csri <= 25) //RISCHIO ELEVATO
            {
                return Dictionary.ResourceManager.GetString("csri25", Dictionary.Culture);
            }

            return "";
        }

        /// <summary>
        /// Returns a fresh nested list on each call, so edits to it reach the evaluation only
        /// through UpdateAnsw. The -1 fill only sizes the lists; every slot is then overwritten by
        /// the matching field, so a -1 remains only if the field itself holds -1.
        /// </summary>
        public static List<List<int>> GetAnswFromEval(Model.ValutazioneM eval)
        {
            //Le risposte per ogni domanda sono inizializzate a -1, che corrisponde alla mancanza di risposta
            List<List<int>> answ = new List<List<int>>()
            {
                new List<int>() {-1, -1, -1}, 
                new List<int>() {-1, -1, -1}, 
                new List<int>() {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1}, 
                new List<int>() {-1, -1, -1}, 
            };
            // The row order fixes the indexing used everywhere else: row 0 holds A1 to A3, row 1
            // B1 to B3, row 2 C1 to C11 and row 3 D1 to D3.
            answ[0][0] = eval.A1;
            answ[0][1] = eval.A2;
            answ[0][2] = eval.A3;
            
            answ[1][0] = eval.B1;
            answ[1][1] = eval.B2;
            answ[1][2] = eval.B3;
            
            answ[2][0] = eval.C1;
            answ[2][1] = eval.C2;
            answ[2][2] = eval.C3;
            answ[2][3] = eval.C4;
            answ[2][4] = eval.C5;
            answ[2][5] = eval.C6;
            answ[2][6] = eval.C7;
            answ[2][7] = eval.C8;
            answ[2][8] = eval.C9;
            answ[2][9] = eval.C10;
            answ[2][10] = eval.C11;
            
            answ[3][0] = eval.D1;
            answ[3][1] = eval.D2;
            answ[3][2] = eval.D3;
            
            return answ;
        }

        /// <summary>
        /// Does the reverse of GetAnswFromEval. answ must have at least the shape 3, 3, 11, 3, or
        /// an index error is thrown before anything is saved.
        /// </summary>
        public static void UpdateAnsw(Model.ValutazioneM eval, List<List<int>> answ)
        {
            eval.A1 = answ[0][0];
            eval.A2 = answ[0][1];
            eval.A3 = answ[0][2];
                
            eval.B1 = answ[1][0];
            eval.B2 = answ[1][1];
            eval.B3 = answ[1][2];
                
            eval.C1 = answ[2][0];
            eval.C2 = answ[2][1];
            eval.C3 = answ[2][2];
            eval.C4 = answ[2][3];
            eval.C5 = answ[2][4];
            eval.C6 = answ[2][5];
            eval.C7 = answ[2][6];
            eval.C8 = answ[2][7];
            eval.C9 = answ[2][8];
            eval.C10 = answ[2][9];
            eval.C11 = answ[2][10];
                
            eval.D1 = answ[3][0];
            eval.D2 = answ[3][1];
            eval.D3 = answ[3][2];
            
            // Persists through InsertValutazione; Csri is not recomputed here, so the stored score
            // keeps whatever value eval already had.
            App.Database.InsertValutazione(eval);
        }

        public static int GetCurrentEvalId()
        {
            // Reads the id of the evaluation in progress from the settings table, under the key at
            // the CURRENT_EVAL position of AppConstants.DbSettingKeys.
            var currentEval = App.Database.GetSettingValue(AppConstants
                .DbSettingKeys[Convert.ToInt32(EnumDbSettings.CURRENT_EVAL)]);
            // Convert.ToInt32 gives 0 for a null value and throws FormatException for non-numeric
            // text.
            return Convert.ToInt32(currentEval);
        }

        public static void AddPrecompiledEval(string title, int settore, List<List<int>> answ)
        {
            var eval = new Model.ValutazioneM(title, settore, answ);
            // The score is computed before insertion so the stored record carries its Csri;
            // CSRI_Calc reads the answers back through the new object's fields.
            eval.Csri = CSRI_Calc(eval);
            
            App.Database.InsertValutazione(eval);
        }

        public static void DeleteEval(Model.ValutazioneM eval)
        {
            // Photos are removed first. Each photo's database row is deleted, then the file of the
            // same name under local application data. The evaluation itself is deleted only after
            // all its photos.
            var fotos = App.Database.GetPhotosEval(eval.Guid, -1);
            foreach (var foto in fotos)
            {
                App.Database.DeleteFoto(foto);
                File_utils.DeleteFile(File_utils.SetFolderPath(File_utils.GetLocalApplicationData(), foto.Name));
            }
            App.Database.DeleteValutazione(eval);
        }
    }
}
