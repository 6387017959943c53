namespace Autodesk.SmartMonkey.SDK.Model
{
    /// <summary>A cloud model of a project, as the project's model list gives it: its id and its name.</summary>
    public class RevitDoc
    {
        public string ModelId { get; set; }
        public string ModelName { get; set; }
    }
}
