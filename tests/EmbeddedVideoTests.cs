/*
 * Checks that the built launcher assembly carries the background video as a non-empty manifest
 * resource.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace MultiWoWLauncher.Tests
{
    public class EmbeddedVideoTests
    {
        [Fact]
        public void BuiltLauncherEmbedsTheBackgroundVideoThatLoadEmbeddedVideoReads()
        {
            // Only the resource is read, so no WPF type is loaded.
            Assembly launcher = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "MultiWoWLauncher.dll"));

            using (Stream video = launcher.GetManifestResourceStream("MultiWoWLauncher.Assets.bg.mp4"))
            {
                // A null stream means no resource has this exact name; checking first keeps Length
                // from throwing.
                Assert.NotNull(video);
                Assert.True(video.Length > 0);
            }
        }
    }
}
