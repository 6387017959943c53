using System.Linq;
using System.Reflection;
using Autodesk.SmartMonkey.Resources;
using Xunit;

namespace SmartMonkeyResources.Tests
{
    /// <summary>
    ///     The chat panel's strings, read through the strongly typed class from the embedded resources.
    /// </summary>
    public class ResourcesTests
    {
        [Fact]
        public void PropertyReturnsItsText()
        {
            Assert.Equal("Available", Resources.AvailableStatusText);
        }

        [Fact]
        public void FormatStringTakesItsArguments()
        {
            // As the notification decorators (018) fill it: the message type word and the sender's name.
            string text = string.Format(Resources.MessageNotificationText, Resources.MessageTypePrivate, "Ann Lee");

            Assert.Contains(Resources.MessageTypePrivate, text);
            Assert.Contains("Ann Lee", text);
        }

        [Fact]
        public void EveryPropertyHasAnEntry()
        {
            var missing = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                .Select(p => p.Name);

            Assert.Empty(missing);
        }
    }
}
