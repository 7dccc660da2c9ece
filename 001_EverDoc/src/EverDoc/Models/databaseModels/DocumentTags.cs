using System;
using Everdoc.Models.databaseModels;

namespace Everdoc.Models.databaseModels {
	/// <summary>
	/// Link row joining one document to one tag, both referenced by their string IDs.
	/// </summary>
	class DocumentTags {
		public String Guid { get; set; }
		public String DocumentID { get; set; }
		public String TagID { get; set; }
	}
}
