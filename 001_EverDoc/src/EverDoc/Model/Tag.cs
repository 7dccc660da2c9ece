using DapperExtensions.Attributes;
using System;
using System.ComponentModel;

namespace EverDoc.Model
{
    /// <summary>
    /// A keyword: the row of table Tag (Color is the colour's text, e.g. "#FF2E8B57") plus the
    /// number of documents that carry it. Equal by Guid, so copies read separately from the
    /// database match the ones in memory.
    /// </summary>
    public class Tag : INotifyPropertyChanged, IEquatable<Tag>
    {
        private string _name;
        private string _color;
        private int _usageCount;

        public string Guid { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        [DapperIgnore]
        public int UsageCount
        {
            get => _usageCount;
            set
            {
                _usageCount = value;
                OnPropertyChanged(nameof(UsageCount));
            }
        }

        public Tag()
        {
        }

        /// <summary>
        /// A new tag with a new Guid.
        /// </summary>
        public Tag(string name, string color = null)
        {
            Guid = System.Guid.NewGuid().ToString();
            _name = name;
            _color = color;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Equals(Tag other)
        {
            return other != null && Guid == other.Guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Tag);
        }

        public override int GetHashCode()
        {
            return Guid?.GetHashCode() ?? 0;
        }
    }
}
