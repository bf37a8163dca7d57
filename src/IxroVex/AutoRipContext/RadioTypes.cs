using System.Collections.Generic;
using System.Text;

namespace IxroVex.AutoRipContext
{
    /// <summary>Left pane layout; stored in the config as int.</summary>
    public enum eColumnLayoutView
    {
        layout_1_column,
        layout_2_column
    }

    /// <summary>Station list order; stored in the config as int (see QueryBuilder.SortTypeStringValue).</summary>
    public enum eStationsSortType
    {
        Ranking,
        Alphabet,
        CutQuality,
        Bitrate,
        None
    }

    public delegate void showSoftStopMessageDelegate(bool forceStop);

    public delegate void showRecordingJobFailedMessage_Delegate(string message);

    /// <summary>A view whose news links (Twitter/Facebook) can be fetched again.</summary>
    public interface INewsRefresh
    {
        void RefreshNewsURLs();
    }

    public class SynchronizedStation
    {
    }

    /// <summary>Choices of the minimum bitrate filters; -1 means no floor.</summary>
    public static class BitrateValueList
    {
        public static List<int> getBitrateList()
        {
            return new List<int> { -1, 32, 48, 64, 96, 112, 128, 160, 192, 256, 320 };
        }
    }
}

namespace IxroVex
{
    public static class JsonSerializerUtil
    {
        /// <summary>Escapes a text for use inside a JSON string (without the quotes).</summary>
        public static string EscapeString(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
