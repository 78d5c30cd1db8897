/*
 * Distinguishes one-to-one chats from group chats.
 */
namespace InstantCore.Social
{
    public enum InstantChatType
    {
        Individual, Group
    }
}
