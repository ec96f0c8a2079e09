using System.Collections.Generic;

namespace Cyrotor
{
    /// <summary>
    /// A set of tags, written as one string: the tags joined by the first of <see cref="StringHelper.Separators"/>.
    /// </summary>
    public class Tags
    {
        private readonly List<StaticString> tags = new List<StaticString>();

        /// <summary>
        /// Gets a value indicating whether the set holds no tag.
        /// </summary>
        public bool IsNullOrEmpty
        {
            get
            {
                return this.tags.Count == 0;
            }
        }

        public static explicit operator Tags(string text)
        {
            Tags tags = new Tags();
            tags.ParseTags(text);
            return tags;
        }

        public void AddTag(StaticString tag)
        {
            if (!this.tags.Contains(tag))
            {
                this.tags.Add(tag);
            }
        }

        public bool Contains(StaticString tag)
        {
            return this.tags.Contains(tag);
        }

        /// <summary>
        /// Adds the tags of a string, as <see cref="ToString"/> writes them; blanks around the tags are ignored.
        /// </summary>
        public void ParseTags(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            foreach (string tag in text.Split(StringHelper.Separators))
            {
                if (tag.Trim().Length > 0)
                {
                    this.AddTag(tag.Trim());
                }
            }
        }

        public void RemoveTag(StaticString tag)
        {
            this.tags.Remove(tag);
        }

        public override string ToString()
        {
            return string.Join(StringHelper.Separators[0].ToString(), this.tags);
        }
    }
}
