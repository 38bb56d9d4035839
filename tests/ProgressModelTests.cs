/*
 * Checks the progress dialog model's starting state, then checks that its main bar raises
 * PropertyChanged only when a written value differs from the one it holds.
 */
using System.Collections.Generic;
using Brimeto.AuthAPI.View;
using Xunit;

namespace Brimeto.AuthAPI.Tests
{
    /// <summary>
    /// The progress dialog's model.
    /// </summary>
    public class ProgressModelTests
    {
        [Fact]
        public void BarsNotifyOnlyOnChange()
        {
            // A new model starts with the long-process title and a visible, indeterminate main
            // bar, and the sub-process bar is hidden.
            var model = new ProgressModel();
            Assert.Equal(Texts.LongProcess, model.WindowTitle);
            Assert.True(model.MainProcess.IsVisible && model.MainProcess.IsIndeterminate);
            Assert.False(model.Subprocess.IsVisible);

            // Records the name of each property that raises PropertyChanged, in order.
            var changed = new List<string>();
            model.MainProcess.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            model.MainProcess.IsIndeterminate = false;
            model.MainProcess.Maximum = 10;
            model.MainProcess.Value = 3;
            // Writing the same Value of 3 again raises no second event.
            model.MainProcess.Value = 3;
            model.MainProcess.Description = null;
            // The expected list has Description only once, so only one of these two writes raises
            // an event.
            model.MainProcess.Description = "";
            Assert.Equal(new[] { "IsIndeterminate", "Maximum", "Value", "Description" }, changed);
        }
    }
}
