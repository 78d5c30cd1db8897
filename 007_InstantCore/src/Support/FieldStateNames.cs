namespace InstantCore.Support
{
    /// <summary>
    /// Values of InstantField.State.
    /// </summary>
    public static class FieldStateNames
    {
        public const int VISIBLE = 1;
    }
}
