/*
 * Holds one property value with a separate slot for each type. date_value uses DateFormatConverter
 * with the yyyy-MM-dd pattern, while the timestamps use default handling.
 */
using Mivoto.Converters;
using Newtonsoft.Json;
using System;

namespace Libms2.Model
{
    public class PropertyValue
    {
        public int? id;
        public String fid;
        public int property_id;
        public String string_value;
        public int? integer_value;
        [JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd")]
        public DateTime? date_value;
        public String text_value;
        public DateTime? created_at;
        public DateTime? updated_at;
    }
}
