/*
 * Declares one contract for filling a FlowDocument from arbitrary data.
 */
using System.Windows.Documents;

namespace PelroLor
{
    public interface IDocumentRenderer
    {
        void Render(FlowDocument doc, object data);
    }
}
