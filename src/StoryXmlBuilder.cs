/*
 * Wraps a finished table XML fragment in the fixed envelope of an IDML story part. The envelope
 * has one story under the normal paragraph style and no character style, and the result is
 * returned as a string.
 */
using System.Text;

class StoryXmlBuilder
{
    public string Build(string tableXml, string storySelf)
    {
        var sb = new StringBuilder();

        sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
        sb.AppendLine("<idPkg:Story xmlns:idPkg=\"http://ns.adobe.com/AdobeInDesign/idml/1.0/packaging\" DOMVersion=\"21.4\">");
        sb.AppendLine($"<Story Self=\"{storySelf}\" AppliedTOCStyle=\"n\" UserText=\"true\">");

        sb.AppendLine("<StoryPreference/>");
        sb.AppendLine("<InCopyExportOption/>");
        sb.AppendLine("<ParagraphStyleRange AppliedParagraphStyle=\"ParagraphStyle/$ID/NormalParagraphStyle\">");
        sb.AppendLine("<CharacterStyleRange AppliedCharacterStyle=\"CharacterStyle/$ID/[No character style]\">");

        // The table XML is inserted as given, with no escaping or checking, so it must already be
        // a well-formed fragment.
        sb.AppendLine(tableXml);

        sb.AppendLine("</CharacterStyleRange>");
        sb.AppendLine("</ParagraphStyleRange>");
        sb.AppendLine("</Story>");
        sb.AppendLine("</idPkg:Story>");

        return sb.ToString();
    }
}
