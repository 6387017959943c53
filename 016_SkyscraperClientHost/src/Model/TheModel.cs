/*
 * Holds the dialog's inputs for a feature-flag query; TheViewModel fills it only on OK, so every
 * string stays null after a cancel.
 */
namespace SkyscraperClientHost.Model
{
    public enum DefaultValueTypeModel
    {
        Enabled,
        Disabled
    }

    public class TheModel
    {
        public string UserId { get; set; }
        public string FeatureName { get; set; }
        public string NamespaceName { get; set; }
        public DefaultValueTypeModel DefaultValue { get; set; }

        public TheModel()
        {
        }
    }
}
