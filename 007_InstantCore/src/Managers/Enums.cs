/*
 * Enumerations for MQTT connection state, result formats, search layout, URL categories and user
 * status.
 */
namespace InstantCore.Managers
{
    public enum MQTTConnectionState
    {
        Connected, Connecting, Disconnected
    }

    public enum ResultType
    {
        JSON, String
    }

    public enum SearchLayout
    {
        Small, Big
    }

    public enum UrlCategory
    {
        dradarix, Listing
    }

    public enum UserStatus
    {
        Online, Offline, IsTyping, Joined
    }
}
