/*
 * Controls how genre labels fade in and out with zoom. Ten fade thresholds get defaults in the
 * constructor and are mirrored into the editable FadeValues string. CmdSetGenreFadeValues parses
 * that string back, logs the outcome and recomputes. UpdateTransparencyParams maps Parent.Zoom to
 * one transparency per genre level with piecewise-linear ramps and copies it onto every genre item
 * by level. Init must supply the genre list before ZoomChanged and ViewportPositionChanged have
 * items to act on.
 */
using System;
using System.Linq;
using ManagedInterfaces;
using System.Collections.Generic;
using System.Windows.Input;
using System.Globalization;
using System.Text;

namespace IxroVex
{
    public class MUGenreSectionDataModel : BindableObject
    {
        /// <summary>
        /// Stays null until Init, so every loop over GenreList checks for null first.
        /// </summary>
        private List<MusicUniverseBaseItem> _genreList = null;

        private string _fadeValues;

        private ICommand _cmdSetGenreFadeValues;

        public MUGenreSectionDataModel(MusicUniverseDataModel dm)
        {
            // Parent must be set before UpdateTransparencyParams at the end of the constructor,
            // since that method reads Parent.Zoom.
            this.Parent = dm;
            this.SuperSuperGenre_FadeoutBegin = 15;
            this.SuperSuperGenre_FadeoutEnd = 22.5;
            this.SuperGenre_FadeinBegin = 6;
            this.SuperGenre_FadeinEnd = 9;
            this.SuperGenre_FadeoutBegin = 20;
            this.SuperGenre_FadeoutEnd = 150;
            this.NormalGenre_FadeinBegin = 6;
            this.NormalGenre_FadeinEnd = 9;
            this.NormalGenre_FadeoutBegin = 20;
            this.NormalGenre_FadeoutEnd = 150;
            // The text order is super-super fade-out begin and end, then super fade-in begin and
            // end, super fade-out begin and end, then the same four for normal genres.
            // Action_UpdateGenreFadeValues reads the values back in exactly this order, not in the
            // order the properties are declared.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(string.Format("{0:F3}", this.SuperSuperGenre_FadeoutBegin));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.SuperSuperGenre_FadeoutEnd));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.SuperGenre_FadeinBegin));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.SuperGenre_FadeinEnd));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.SuperGenre_FadeoutBegin));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.SuperGenre_FadeoutEnd));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.NormalGenre_FadeinBegin));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.NormalGenre_FadeinEnd));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.NormalGenre_FadeoutBegin));
            strBuilder.Append(MUSectionDataModel.ITEM_SEPARATOR);
            strBuilder.Append(' ');
            strBuilder.Append(string.Format("{0:F3}", this.NormalGenre_FadeoutEnd));
            this.FadeValues = strBuilder.ToString();
            // GenreList is still null here, so only the three transparency values are computed and
            // no item is touched.
            this.UpdateTransparencyParams();
        }

        public double SuperSuperGenre_FadeoutBegin { get; set; }
        public double SuperSuperGenre_FadeoutEnd { get; set; }
        public double SuperGenre_FadeoutBegin { get; set; }
        public double SuperGenre_FadeoutEnd { get; set; }
        public double SuperGenre_FadeinBegin { get; set; }
        public double SuperGenre_FadeinEnd { get; set; }

        public double NormalGenre_FadeoutBegin { get; set; }
        public double NormalGenre_FadeoutEnd { get; set; }
        public double NormalGenre_FadeinBegin { get; set; }
        public double NormalGenre_FadeinEnd { get; set; }

        /// <summary>
        /// Used directly as item opacity: 1.0 is fully shown, 0.0 hidden, and ramps give values in
        /// between.
        /// </summary>
        public double SuperSuperGenre_Transparency { get; set; }
        public double SuperGenre_Transparency { get; set; }
        public double NormalGenre_Transparency { get; set; }

        public string FadeValues
        {
            get { return _fadeValues; }
            set
            {
                if(value != _fadeValues)
                {
                    _fadeValues = value;
                    Notify("FadeValues");
                }
            }

        }

        public MusicUniverseDataModel Parent { get; private set; }

        public List<MusicUniverseBaseItem> GenreList
        { 
            get { return _genreList; }
        }

        #region commands

        public ICommand CmdSetGenreFadeValues
        {
            get
            {
                return _cmdSetGenreFadeValues ?? (_cmdSetGenreFadeValues = new CommandHandler(() => Action_UpdateGenreFadeValues(), true));
            }
        }

        /// <summary>
        /// The do/while(false) lets each failure break out early. Each value is stored as soon as
        /// it parses, so a failure at position k leaves positions before k applied and the rest
        /// unchanged. The log line ("OK" or the error) is written and transparencies are recomputed
        /// in every case.
        /// </summary>
        private void Action_UpdateGenreFadeValues()
        {
            string strRes = "OK";
            
            // No sign flag, so negative thresholds are rejected as parse failures.
            NumberStyles style = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
            CultureInfo culture = CultureInfo.CurrentCulture;
            string[] val = FadeValues.Split(new char[] { MUSectionDataModel.ITEM_SEPARATOR });
            double parsed = 0.0;
            do
            {
                // Exactly ten entries are required, matching the ten values the constructor
                // writes.
                if((val == null) || (val.Count() != 10))
                {
                    strRes = "genre fade list != 10";
                    break;
                }
                if (!Double.TryParse(val[0].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperSuperGenre_FadeoutBegin = parsed;
                if (!Double.TryParse(val[1].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperSuperGenre_FadeoutEnd = parsed;
                if (!Double.TryParse(val[2].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperGenre_FadeinBegin = parsed;
                if (!Double.TryParse(val[3].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperGenre_FadeinEnd = parsed;
                if (!Double.TryParse(val[4].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperGenre_FadeoutBegin = parsed;
                if (!Double.TryParse(val[5].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    SuperGenre_FadeoutEnd = parsed;
                if (!Double.TryParse(val[6].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    NormalGenre_FadeinBegin = parsed;
                if (!Double.TryParse(val[7].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    NormalGenre_FadeinEnd = parsed;
                if (!Double.TryParse(val[8].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    NormalGenre_FadeoutBegin = parsed;
                if (!Double.TryParse(val[9].Trim(' '), style, culture, out parsed))
                {
                    strRes = "parse genre fade value failed";
                    break;
                }
                else
                    NormalGenre_FadeoutEnd = parsed;
                break;


            } while (false);
            // Parent.DebugDataModel must exist here; the line only appears in the log while
            // logging is active.
            Parent.DebugDataModel.UpdateLog(strRes);

            this.UpdateTransparencyParams();

        }
        #endregion

        public void Init(List<MusicUniverseBaseItem> source)
        {
            // Copies the source so later changes to the caller's list do not alter the genres
            // handled here.
            this._genreList = new List<MusicUniverseBaseItem>(source);
        }


        public void ZoomChanged()
        {
            if(this.GenreList != null)
            {
                // The foreach casts each element, so every item in GenreList must be a
                // MusicUniverseGenreItemData or the loop throws InvalidCastException.
                foreach (MusicUniverseGenreItemData elem in GenreList)
                {
                    // Items get the new zoom before the opacities are recomputed from it.
                    elem.ZoomFactor = Parent.Zoom;
                }
            }
            UpdateTransparencyParams();

        }

        public void ViewportSizeChanged()
        {


        }

        public void ViewportPositionChanged()
        {
            if (this.GenreList != null)
            {
                foreach (MusicUniverseGenreItemData elem in GenreList)
                {
                    // Only genres with positive opacity are laid out, so fully faded genres are
                    // skipped.
                    if(elem.Opacity > 0.0)
                        elem.UpdateCanvasSizeAndPosition();
                }
            }
        }

        private void UpdateGenreOpacity()
        {
            if (this.GenreList != null)
            {
                foreach (MusicUniverseGenreItemData elem in GenreList)
                {
                    // Any level other than SuperSuper or Super gets the normal-genre value.
                    if (elem.GenreLevel == MusicUniverseGenreItemData.GenreLevelEnum.SuperSuper)
                    {
                        elem.Opacity = SuperSuperGenre_Transparency;
                    }
                    else if (elem.GenreLevel == MusicUniverseGenreItemData.GenreLevelEnum.Super)
                    {
                        elem.Opacity = SuperGenre_Transparency;
                    }
                    else
                    {
                        elem.Opacity = NormalGenre_Transparency;
                    }
                }
            }
        }

        private void UpdateTransparencyParams()
        {
            // Super-super genres are fully visible below the fade-out begin and fall linearly to 0
            // at its end. With defaults 15 and 22.5, zoom 18.75 gives (22.5 − 18.75) / 7.5 = 0.5.
            // When begin equals end, no zoom satisfies begin ≤ zoom < end, so the division is
            // never reached.
            if (Parent.Zoom < SuperSuperGenre_FadeoutBegin)
            {
                SuperSuperGenre_Transparency = 1.0;
            }
            else if (SuperSuperGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < SuperSuperGenre_FadeoutEnd)
            {
                SuperSuperGenre_Transparency = (SuperSuperGenre_FadeoutEnd - Parent.Zoom) / (SuperSuperGenre_FadeoutEnd - SuperSuperGenre_FadeoutBegin);

            }
            else if (Parent.Zoom > SuperSuperGenre_FadeoutEnd)
            {
                SuperSuperGenre_Transparency = 0.0;
            }


            // Super genres are 0 below fade-in begin, rise linearly to 1 at fade-in end, stay at 1
            // until fade-out begin, then fall to 0 at fade-out end. With defaults 6, 9, 20 and
            // 150, zoom 7.5 gives (7.5 − 6) / 3 = 0.5, and zoom 85 gives (150 − 85) / 130 = 0.5.
            if (Parent.Zoom < SuperGenre_FadeinBegin)
            {
                SuperGenre_Transparency = 0.0;
            }
            else if (SuperGenre_FadeinBegin <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeinEnd)
            {
                SuperGenre_Transparency = (Parent.Zoom - SuperGenre_FadeinBegin) / (SuperGenre_FadeinEnd - SuperGenre_FadeinBegin);
            }
            else if (SuperGenre_FadeinEnd <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeoutBegin)
            {
                SuperGenre_Transparency = 1.0;
            }
            else if (SuperGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeoutEnd)
            {
                SuperGenre_Transparency = (SuperGenre_FadeoutEnd - Parent.Zoom) / (SuperGenre_FadeoutEnd - SuperGenre_FadeoutBegin);
            }
            else if (Parent.Zoom > SuperGenre_FadeoutEnd)
            {
                SuperGenre_Transparency = 0.0;
            }

            // Normal genres follow the same four-stage shape with their own thresholds, which
            // default to the same 6, 9, 20 and 150 as super genres.
            if (Parent.Zoom < NormalGenre_FadeinBegin)
            {
                NormalGenre_Transparency = 0.0;
            }
            else if (NormalGenre_FadeinBegin <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeinEnd)
            {
                NormalGenre_Transparency = (Parent.Zoom - NormalGenre_FadeinBegin) / (NormalGenre_FadeinEnd - NormalGenre_FadeinBegin);
            }
            else if (NormalGenre_FadeinEnd <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeoutBegin)
            {
                NormalGenre_Transparency = 1.0;
            }
            else if (NormalGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeoutEnd)
            {
                NormalGenre_Transparency = (NormalGenre_FadeoutEnd - Parent.Zoom) / (NormalGenre_FadeoutEnd - NormalGenre_FadeoutBegin);
            }
            else if (Parent.Zoom > NormalGenre_FadeoutEnd)
            {
                NormalGenre_Transparency = 0.0;
            }



            // Pushes the new values onto the items; this does nothing until Init has supplied a
            // list.
            UpdateGenreOpacity();

        }


    }
}
