/*
 * Checks that stored selection values parse only from 0 or 1, given as int or string. It also
 * checks that a selections object reads each setting through a lookup delegate and reports every
 * change to a save callback.
 */
using System.Collections.Generic;
using Xunit;

namespace VibepolloInstaller.Tests
{
    public sealed class InstallerDriverSelectionsTests
    {
        [Fact]
        public void SelectionsReadOnlyZeroOrOneAndSaveEachChange()
        {
            foreach (var value in new object[] { 0, 1, "0", "1" })
            {
                Assert.Equal(int.Parse(value.ToString()), InstallerDriverSelectionStore.Parse(value));
            }
            foreach (var value in new object[] { "2", "yes", "", null })
            {
                Assert.Null(InstallerDriverSelectionStore.Parse(value));
            }

            var saved = new List<string>();
            // The lookup returns 0 for GamepadEnabled and nothing for DisplayEnabled, so the test
            // expects an absent value to mean enabled. Saves are recorded as the name plus the
            // bool text, e.g. "DisplayEnabledFalse".
            var selections = new InstallerDriverSelections(name => name == "GamepadEnabled" ? 0 : (int?)null, (name, selected) => saved.Add(name + selected));
            Assert.True(selections.DisplayEnabled);
            Assert.False(selections.GamepadEnabled);
            selections.SelectDisplay(false);
            selections.SelectGamepad(true);
            Assert.Equal(new[] { "DisplayEnabledFalse", "GamepadEnabledTrue" }, saved);
        }
    }
}
