namespace Autodesk.SmartMonkey.DB
{
    //an object can synch from the given dto.
    //Tdto: tyhe dto type used to synch
    public interface ISynchable<TDto>
    {
        /// <summary>
        /// The key that matches this object to its dto.
        /// </summary>
        string GetId();
        /// <summary>
        /// Lets callers skip Synch when nothing differs.
        /// </summary>
        bool IdenticalWith(TDto other);
        void Synch(TDto other);
    }

}
