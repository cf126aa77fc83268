/*
 * Holds comment data: start and end times are seconds stored as doubles, and created_at is a raw
 * string. Helper methods turn these into display text, and Comments wraps one page of entries
 * together with a total count.
 */
using System;

namespace Libms2.Model
{
    public class CommentEntry
    {
        public String id;
        public String message;
        public ParentMessage parent_message;
        public String created_at;
        public bool unread;
        public UserEntry user;
        public double start_time;
        public double end_time;
        public String snap;
        public String annotation;
        public bool has_children;
        public bool last_reply;

        public string startTime()
        {
            // Gives whole minutes and the leftover whole seconds, both zero-padded, so 125.7
            // becomes 02:05.
            return string.Format("{0:00}:{1:00}",
               (int)(start_time / 60),
               (int)(start_time % 60));
        }

        public string startAndEndTime()
        {
            // Unlike startTime, minutes are not padded here, so 65 and 130 give 1:05 - 2:10.
            return string.Format("{0}:{1:00} - {2}:{3:00}",
               (int)(start_time / 60), (int)(start_time % 60),
               (int)(end_time / 60), (int)(end_time % 60));
        }

        public string getCreatedAt()
        {
            try
            {
                // Parsing uses the current culture and only FormatException is caught, so a null
                // created_at throws ArgumentNullException instead of returning ?.
                var dt = DateTime.Parse(created_at);
                return dt.ToString("MM/dd HH:mm");
            }
            catch (FormatException)
            {
                // 未知のフォーマット
                return "?";
            }
        }

        public double markerStartTime()
        {
            return start_time;
        }

        public double markerEndTime()
        {
            return end_time;
        }
    }

    public class ParentMessage
    {
        public int id;
    }

    public class Comments
    {
        public int total_count;
        public CommentEntry[] entries;
    }
}
