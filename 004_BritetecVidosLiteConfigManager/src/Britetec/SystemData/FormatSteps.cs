/*
 * The step and the status of a
 * disk-format progress message (FormatStatus), kept as the numbers the recorder sends.
 */
namespace Britetec.SystemData
{
    public enum Format_Step : ushort
    {
    }

    public enum Format_Status : ushort
    {
    }
}
