using System.Collections;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Program.Tests
{
    public class ResourceTests
    {
        static readonly Assembly Program = typeof(PELRARA.FlashPlayer).Assembly;

        static string[] Names(IResourceReader reader)
        {
            var names = new System.Collections.Generic.List<string>();
            for (IDictionaryEnumerator entry = reader.GetEnumerator(); entry.MoveNext();)
                names.Add((string)entry.Key);
            return names.ToArray();
        }

        [Fact]
        public void FlashPlayerResourcesHoldItsIcon()
        {
            using (var reader = new System.Resources.Extensions.DeserializingResourceReader(Program.GetManifestResourceStream("PELRARA.FlashPlayer.resources")))
                Assert.Contains("$this.Icon", Names(reader));
        }

        [Fact]
        public void ImagesThatTheWindowsLoadAreResources()
        {
            string[] names;
            using (var reader = new ResourceReader(Program.GetManifestResourceStream("SHIELD.g.resources")))
                names = Names(reader);

            foreach (string image in new[] { "nopause", "nofinish", "unknown_file", "video", "audio", "pdf", "swf", "epub", "folder",
                "book", "book-light", "ic_test_default", "ic_test_paused", "ic_test_finished", "remove_filter" })
                Assert.Contains("images/" + image + ".png", names);
            foreach (string picture in new[] { "nocalculator", "ic_action_thumb_up", "ic_action_thumb_down" })
                Assert.Contains("resources/pictures/" + picture + ".png", names);
        }
    }
}
