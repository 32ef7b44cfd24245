/*
 * The notification actions the server performs, one for each channel of AvailableActions; the
 * server receives an action by its name.
 */
namespace ColorStatusExecutableAction.Connectivity
{
    public enum Action
    {
        Mail,
        Call,
        Sms,
        WhatsApp,
        Telegram,
        Discord,
        Pushsafer
    }
}
