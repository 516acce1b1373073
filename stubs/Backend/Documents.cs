// What the stand-in backend derives from a stored transcript: the transcript and translation JSON files the client's
// SentenceModelHelpers reads, summaries in Markdown under a template's sections, translations marked with their
// language, and the txt, srt, docx and odt documents of /api/v2/download/document.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json;

namespace Backend;

public static class Documents
{
    public static string Mark(string language, string text) => $"[{language}] {text}";

    public static byte[] SentencesFile(List<Sentence> sentences) => JsonSerializer.SerializeToUtf8Bytes(sentences, State.Json);

    public static List<Sentence> Translate(List<Sentence> sentences, string language) =>
        sentences.Select(sentence => sentence with { Text = Mark(language, sentence.Text) }).ToList();

    /// <summary>The transcript spread over the template's enabled sections in order (its custom blocks always: the
    /// program has no switch for them), each section holding its share of the sentences, then (if asked) each
    /// speaker's turns.</summary>
    public static string SummaryText(Summary summary, string meetingName, List<Sentence> sentences, string? role, string? purpose)
    {
        var text = new StringBuilder();
        text.Append($"# {(string.IsNullOrWhiteSpace(summary.Topic) ? meetingName : summary.Topic)}\n\n");
        var labels = new[] { summary.TemplateName, summary.Language, role, purpose }.Where(label => !string.IsNullOrEmpty(label));
        text.Append($"_{string.Join(" · ", labels)}_\n\n");
        var sections = summary.Sections.Where(section => section.Enabled || section.Name == "custom_sections").ToList();
        if (sections.Count == 0)
        {
            sections = [new Section("summary", "Summary", "", true)];
        }
        for (var i = 0; i < sections.Count; i++)
        {
            var from = i * sentences.Count / sections.Count;
            var part = sentences.GetRange(from, (i + 1) * sentences.Count / sections.Count - from);
            var heading = string.IsNullOrWhiteSpace(sections[i].Title) ? sections[i].Name : sections[i].Title;
            text.Append($"## {heading}\n\n");
            if (part.Count == 0)
            {
                text.Append("No speech in this part of the meeting.\n\n");
                continue;
            }
            text.Append($"{part.Count} segment(s) from {part[0].StartTime:0.0} s to {part[^1].EndTime:0.0} s, " +
                $"speaker(s) {string.Join(", ", part.Select(sentence => sentence.SpeakerId).Distinct())}:\n\n");
            foreach (var sentence in part)
            {
                text.Append($"- Speaker {sentence.SpeakerId}: {sentence.Text}\n");
            }
            text.Append('\n');
        }
        if (summary.SpeakerDialogue)
        {
            text.Append("## Speaker dialogue\n\n");
            foreach (var speaker in sentences.GroupBy(sentence => sentence.SpeakerId))
            {
                text.Append($"- Speaker {speaker.Key}: {speaker.Count()} turn(s), " +
                    $"{speaker.Sum(sentence => sentence.EndTime - sentence.StartTime):0.0} seconds\n");
            }
        }
        return text.ToString();
    }

    /// <summary>A document of the given type (txt, srt, docx, odt) holding the sentences and, if any, the summary.</summary>
    public static byte[]? Document(string fileType, string title, string createdAt, string heading, List<Sentence> sentences, string? summary)
    {
        if (fileType == "srt")
        {
            var cues = sentences.Select((sentence, i) =>
                $"{i + 1}\n{SrtTime(sentence.StartTime)} --> {SrtTime(sentence.EndTime)}\n{sentence.Text}\n");
            return Encoding.UTF8.GetBytes(string.Join("\n", cues));
        }
        var lines = new List<string> { title, createdAt, "", heading };
        lines.AddRange(sentences.Select(sentence =>
            $"[{TimeSpan.FromSeconds(sentence.StartTime):hh\\:mm\\:ss}] Speaker {sentence.SpeakerId}: {sentence.Text}"));
        if (summary != null)
        {
            lines.Add("");
            lines.AddRange(summary.TrimEnd().Split('\n'));
        }
        return fileType switch
        {
            "txt" => Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n"),
            "docx" => Zip(
                ("[Content_Types].xml", """<?xml version="1.0" encoding="UTF-8" standalone="yes"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>"""),
                ("_rels/.rels", """<?xml version="1.0" encoding="UTF-8" standalone="yes"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>"""),
                ("word/document.xml", """<?xml version="1.0" encoding="UTF-8" standalone="yes"?><w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>"""
                    + string.Concat(lines.Select(line => $"<w:p><w:r><w:t xml:space=\"preserve\">{SecurityElement.Escape(line)}</w:t></w:r></w:p>"))
                    + "</w:body></w:document>")),
            "odt" => Zip(
                ("mimetype", "application/vnd.oasis.opendocument.text"),
                ("META-INF/manifest.xml", """<?xml version="1.0" encoding="UTF-8"?><manifest:manifest xmlns:manifest="urn:oasis:names:tc:opendocument:xmlns:manifest:1.0" manifest:version="1.2"><manifest:file-entry manifest:full-path="/" manifest:version="1.2" manifest:media-type="application/vnd.oasis.opendocument.text"/><manifest:file-entry manifest:full-path="content.xml" manifest:media-type="text/xml"/><manifest:file-entry manifest:full-path="styles.xml" manifest:media-type="text/xml"/></manifest:manifest>"""),
                ("styles.xml", """<?xml version="1.0" encoding="UTF-8"?><office:document-styles xmlns:office="urn:oasis:names:tc:opendocument:xmlns:office:1.0" office:version="1.2"><office:styles/></office:document-styles>"""),
                ("content.xml", """<?xml version="1.0" encoding="UTF-8"?><office:document-content xmlns:office="urn:oasis:names:tc:opendocument:xmlns:office:1.0" xmlns:text="urn:oasis:names:tc:opendocument:xmlns:text:1.0" office:version="1.2"><office:body><office:text>"""
                    + string.Concat(lines.Select(line => $"<text:p>{SecurityElement.Escape(line)}</text:p>"))
                    + "</office:text></office:body></office:document-content>")),
            _ => null,
        };
    }

    private static string SrtTime(double seconds) => TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss\,fff");

    /// <summary>A zip package; the first entry is stored uncompressed (the ODF mimetype rule).</summary>
    private static byte[] Zip(params (string Name, string Text)[] entries)
    {
        using var stream = new MemoryStream();
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            foreach (var (name, text) in entries)
            {
                var entry = archive.CreateEntry(name, name == entries[0].Name ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
                writer.Write(text);
            }
        }
        return stream.ToArray();
    }
}
