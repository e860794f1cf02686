using Bentley.DgnPlatformNET;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class UnNestAttachments
    {
        /// <summary>
        /// Copies the nested attachments of the active model's attachments in as its own attachments,
        /// unless one with that logical name is there already.
        /// </summary>
        /// <param name="unparsed">Wildcard on the logical names of the attachments to un-nest; empty means all</param>
        public static void UnNest(string unparsed)
        {
            DgnModel model = DgnHelper.GetActiveModel();
            // A null or blank argument becomes "*", so every attachment is un-nested.
            string filter = (unparsed == null || unparsed.Trim().Length == 0) ? "*" : unparsed.Trim();
            int count = 0;

            foreach (DgnAttachment attachment in model.GetDgnAttachments())
            {
                // Only the outer attachment's name is filtered; all of its nested attachments are
                // considered.
                if (!InfraUtils.IsMatchStr(attachment.LogicalName, filter))
                    continue;

                foreach (DgnAttachment nested in attachment.GetDgnAttachments())
                {
                    if (DgnHelper.GetAttachmentFromLogical(nested.LogicalName) != null)
                        continue;

                    // The copy points at the same file and model as the nested attachment and
                    // takes over its logical name and description.
                    DgnDocumentMoniker moniker = DgnDocumentMoniker.CreateFromFileName(nested.AttachFileName, null);
                    DgnAttachment copy = model.CreateDgnAttachment(moniker, nested.AttachModelName);
                    copy.LogicalName = nested.LogicalName;
                    copy.AttachDescription = nested.AttachDescription;
                    copy.WriteToModel(false);
                    count++;
                }
            }

            // Counts only the copies written; skipped names are not counted.
            DgnHelper.ShowMessage(OutputMessagePriority.Info, "Kopierade in " + count + " nestade referensfiler");
        }
    }
}
