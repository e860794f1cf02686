/*
 * Keeps a displayable element agenda and switches highlighting of its members on and off. In
 * SingleHighlight mode, the default, adding an element first empties the agenda so at most one is
 * held; MultipleHighlight accumulates them. Adding does not highlight by itself, so Hilite or
 * Highlight(true) must follow. Dispose clears highlighting and empties the agenda before disposing
 * it.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Element = Bentley.DgnPlatformNET.Elements.Element;

namespace InfraTools
{
    class ElementHighlighter : IDisposable
    {
        public enum HighlightCriteria
        {
            SingleHighlight,
            MultipleHighlight
        }
        private ElementAgendaDisplayable elementAgenda_ = null;
        private HighlightCriteria highlightCriteria_;

        public ElementHighlighter()
        {
            elementAgenda_ = new ElementAgendaDisplayable();
            highlightCriteria_ = HighlightCriteria.SingleHighlight;
        }

        public HighlightCriteria Criteria
        {
            set
            {
                highlightCriteria_ = value;
            }
            get
            {
                return highlightCriteria_;
            }
        }

        public void Hilite()
        {
            elementAgenda_.Hilite();
        }
        public void ClearHilite()
        {
            elementAgenda_.ClearHilite();
        }
        public void Highlight(bool on)
        {
            if (on)
                elementAgenda_.Hilite();
            else
                elementAgenda_.ClearHilite();
        }

        public void Empty()
        {
            elementAgenda_.ClearHilite();
            // ClearHilite acts on the agenda's entries, so it must run before they are removed.
            elementAgenda_.Empty(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (elementAgenda_ != null)
                {
                    Empty();
                    elementAgenda_.Dispose();
                }
            }
        }

        public void AddElement(Element el)
        {
            if (highlightCriteria_ == HighlightCriteria.SingleHighlight)
            {
                elementAgenda_.Empty(true);
            }
            elementAgenda_.Insert(el, true);

        }

        public void RemoveElement(Element el)
        {
            // Invalidating the element marks its entry so DropInvalidEntries removes it, and any
            // other entry already invalid is dropped too. Its highlight is not cleared here.
            el.Invalidate();
            elementAgenda_.DropInvalidEntries();
        }

    }
}
