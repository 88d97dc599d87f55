/*
 * One row of the tags table, a
 * free name/value pair of a device (/system/devices/device/tags/<name>value</name>).
 */
namespace Britetec.SystemData.SQL.DAO
{
    public class Tag
    {
        public string device_id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }
}
