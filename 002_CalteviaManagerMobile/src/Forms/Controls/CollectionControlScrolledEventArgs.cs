using System;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A scroll position handed to a list container: the viewport height, the scroll offset and
    /// the container's own offset inside the scrolled content.
    /// </summary>
    public class CollectionControlScrolledEventArgs : EventArgs
    {
        public double HeightAvailable { get; set; }

        public double ItemsOffset { get; set; }

        public double ScrollTop { get; set; }
    }
}
