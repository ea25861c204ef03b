/*
 * Covers two helpers. InputDialog names its controls CTRL0, CTRL1 and so on in the order they are
 * added, and reads values back by those names. GridViewHelper hashes a serialized table so that
 * any edit shows up as a changed hash.
 */
using System.Data;
using MELDARA.CommonUI;
using Xunit;

namespace Tests.CommonUI
{
    public class InputDialogTests
    {
        [Fact]
        public void addedControlsAreReadByName()
        {
            using (InputDialog d = new InputDialog())
            {
                d.clearControls();
                d.addEdit("42");
                d.addCheckbox("Enable", true);
                d.addComboBox(new string[] { "psi", "kPa" }, 1);
                // In add order: the edit holds "42", the checked box reads "Y", and the combo
                // shows the item at index 1, "kPa". A name with no control, such as CTRL9, gives
                // "".
                Assert.Equal("42", d.getValueByName("CTRL0"));
                Assert.Equal("Y", d.getValueByName("CTRL1"));
                Assert.Equal("kPa", d.getValueByName("CTRL2"));
                Assert.Equal("", d.getValueByName("CTRL9"));
            }
            // Given a list of choices, the dialog starts with the first choice selected.
            using (InputDialog d = new InputDialog(new string[] { "Serial", "TCP" }))
                Assert.Equal("Serial", d.getCheckChoice());
        }
    }

    public class GridViewHelperTests
    {
        [Fact]
        public void configHashChangesWhenATableIsEdited()
        {
            GridViewHelper h = new GridViewHelper();
            DataTable t = new DataTable("Registers");
            t.Columns.Add("PARAMETER");
            t.Columns.Add("Value");
            t.Rows.Add("SampleRate", "10");
            string hash = h.calculatSHA(h.Serialize(t));
            // A copy with the same contents hashes the same, so the hash depends on the data.
            // Editing one cell must change it.
            Assert.Equal(hash, h.calculatSHA(h.Serialize(t.Copy())));
            t.Rows[0]["Value"] = "11";
            Assert.NotEqual(hash, h.calculatSHA(h.Serialize(t)));
        }
    }
}
