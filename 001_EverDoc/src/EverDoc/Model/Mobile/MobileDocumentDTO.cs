/*
 * Data shapes for a mobile document API call. Meta holds a status flag, an error with a code and
 * two messages, and a check interval. Data holds a single file and a list of documents, each with
 * an id, hash, MIME type, size, name and upload date.
 */
using System;
using System.Collections.Generic;

namespace EverDoc.Model.Mobile
{
    public sealed class MobileDocumentApiCall
    {
        public MetaDTO Meta { get; set; }

        public DataDTO Data { get; set; }
    }

    public sealed class MetaDTO
    {
        public bool Status { get; set; }
        public ErrorDTO Error { get; set; }
        public int NextCheckInterval { get; set; }
    }

    public sealed class ErrorDTO
    {
        public int Code { get; set; }
        public string  Message { get; set; }
        public string CustomerMessage { get; set; }
    }

    public sealed class DataDTO
    {
        public MobileDocumentDTO File { get; set; }

        public List<MobileDocumentDTO> Documents { get; set; }
    }

    public sealed class MobileDocumentDTO
    {
        public string DocumentId { get; set; }
        public string Hash { get; set; }
        public string Mime { get; set; }
        public int Size {  get; set; }
        public string Name { get; set; }
        public DateTime UploadDate { get; set; }
    }
}
