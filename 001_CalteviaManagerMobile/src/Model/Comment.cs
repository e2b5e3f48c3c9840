/*
 * Holds a comment's text, its author and when it was written.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
    public class Comment
    {
        public string Text { get; set; }
        public string Author { get; set; }
        public DateTime WrittenAt { get; set; }
    }
}
