/*
 * Checks XmlMerge.Merge on small calibration documents and FirmwareFileTypeForm's choice of file
 * type from a file name.
 */
using System.Xml;
using MixCommon;
using Xunit;

namespace MixFirmware.Tests
{
    /// <summary>
    /// Calibration merging and the file type form's preselection.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void MergeMatchesByNameAndNTakesValuesAndAddsMissingOnlyWhenAsked()
        {
            XmlDocument current = Xml("<C><N n=\"System\"><V n=\"SerialNr\">150</V><V n=\"Gain\">1.0</V></N><N n=\"Gain\"><V n=\"X\">1</V></N></C>");
            XmlDocument update = Xml("<C><N n=\"System\"><V n=\"Gain\">2.5</V><N n=\"Sub\"><V n=\"Y\">2</V></N></N><V n=\"Top\">3</V></C>");

            // With the third argument true, N elements match by name and n attribute. System takes
            // Gain 2.5 and keeps SerialNr 150, and the new Sub node and the top-level Top value
            // are appended. The separate N named Gain is left alone.
            Assert.Equal("<C><N n=\"System\"><V n=\"SerialNr\">150</V><V n=\"Gain\">2.5</V><N n=\"Sub\"><V n=\"Y\">2</V></N></N>"
                + "<N n=\"Gain\"><V n=\"X\">1</V></N><V n=\"Top\">3</V></C>", XmlMerge.Merge(current, update, true).OuterXml);
            // With false, only existing values change: Gain becomes 2.5, while Sub and Top are not
            // added.
            Assert.Equal("<C><N n=\"System\"><V n=\"SerialNr\">150</V><V n=\"Gain\">2.5</V></N><N n=\"Gain\"><V n=\"X\">1</V></N></C>",
                XmlMerge.Merge(current, update, false).OuterXml);
        }

        static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void FileTypeFormPreselectsByFileNamePrefix()
        {
            // The prefix match ignores case, so Vax1 gives Vax. The name idax, starting with
            // neither crb nor vax, gives Amx.
            Assert.Equal(FirmwareFileTypeForm.Selected.Crb, new FirmwareFileTypeForm("crb_v2").GetSelected());
            Assert.Equal(FirmwareFileTypeForm.Selected.Vax, new FirmwareFileTypeForm("Vax1").GetSelected());
            Assert.Equal(FirmwareFileTypeForm.Selected.Amx, new FirmwareFileTypeForm("idax").GetSelected());
        }
    }
}
