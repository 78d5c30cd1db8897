namespace InstantCore.Features
{
    /// <summary>
    /// A feature kept in an object's options, known by its Name.
    /// </summary>
    public class InstantFeature
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The feature marking an item bound to an object (see InstantBindingContext).
    /// </summary>
    public class Binding : InstantFeature
    {
        public Binding()
        {
            Name = nameof(Binding);
        }
    }
}
