using System.Linq;
using System.Xml;

namespace MixCommon
{
    /// <summary>
    /// Merges calibration documents: a root holding N elements (nodes) and V elements (values),
    /// each named by its n attribute.
    /// </summary>
    public static class XmlMerge
    {
        /// <summary>
        /// Returns a copy of current with the update merged in. Elements match by element name and
        /// n attribute; a matched value takes the update's text, a matched node is merged in turn.
        /// </summary>
        /// <param name="addMissing">Whether elements of the update that current lacks are added.</param>
        public static XmlDocument Merge(XmlDocument current, XmlDocument update, bool addMissing)
        {
            XmlDocument merged = (XmlDocument)current.Clone();
            Merge(merged.DocumentElement, update.DocumentElement, addMissing);
            return merged;
        }

        private static void Merge(XmlElement target, XmlElement source, bool addMissing)
        {
            foreach (XmlElement element in source.ChildNodes.OfType<XmlElement>())
            {
                XmlElement match = target.ChildNodes.OfType<XmlElement>().FirstOrDefault(
                    e => e.Name == element.Name && e.GetAttribute("n") == element.GetAttribute("n"));
                if (match == null)
                {
                    if (addMissing)
                        target.AppendChild(target.OwnerDocument.ImportNode(element, true));
                }
                else if (element.Name == "V")
                    match.InnerText = element.InnerText;
                else
                    Merge(match, element, addMissing);
            }
        }
    }
}
