using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using EverDocCommons.Model.Enums;

namespace EverDocEnvironment.Helper
{
    /// <summary>
    /// The Microsoft Office installation that would convert office documents to PDF. Microsoft
    /// Office is a host program this build can't use, so the environment always reports it absent:
    /// it supports no document type.
    /// </summary>
    public class MicrosoftOfficeEnvironment
    {
        public MicrosoftOfficeEnvironment(IAbLog log)
        {
            log?.Info("Microsoft Office is not available; it converts no documents.");
        }

        public List<DocumentType> SupportedFileTypes { get; } = new List<DocumentType>();
    }
}
