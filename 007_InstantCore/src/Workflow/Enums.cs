/*
 * Enumerations for workflow actions and their classes, field types and node state, separate from
 * enums of the same name elsewhere.
 */
namespace InstantCore.Workflow
{
    public enum ActionClass
    {
        Confirmation, Destructive, Neutral
    }

    public enum ActionType
    {
        GetRequest, PostRequest, MQTTCommand, Abort
    }

    public enum FieldType
    {
        String, Number
    }

    public enum NodeState
    {
        Active, Inactive
    }
}
