/*
 * Which actions run on a match. Stored in the settings and with each area.
 */
namespace ColorStatusExecutableAction
{
    public class ActionSelection
    {
        public bool Kill { get; set; }
        public bool Save { get; set; }
        public bool Mail { get; set; }
        public bool Call { get; set; }
        public bool Sms { get; set; }
        public bool Telegram { get; set; }
        public bool Discord { get; set; }
        public bool Pushsafer { get; set; }
    }
}
