namespace SmartMonkeyDB.Interface
{
    // an interface for editing, deleting if an user is editing something
    public interface IDraggable
    {
        // to indicate the user is editing
        bool IsEditing { get; }

    }
}
