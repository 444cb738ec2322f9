/*
 * Internal data-contract types for messages, voicemails and device details, plus the helpers they
 * rely on. ShortMessage and VoicemailRecord keep a date in a LaxDate and a duration in a
 * LaxDuration. A public DateTime or TimeSpan property and a private serialized long or int
 * property both read and write that one field, so the wire carries epoch milliseconds and whole
 * seconds while callers see .NET types. DeviceInfo gathers device, OS and assembly names in its
 * constructor and turns itself into JSON in ToString, adding an install ID kept in application
 * settings. ParentChildList and ParentList expose a list of a derived type as a read-only list of
 * its base type without copying it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Pritenex.Properties;

namespace Pritenex.Internal
{
    [DataContract]
    internal class ShortMessage : IShortMessage
    {
        [DataMember(Name = "id", Order = 0)]
        public long Id { get; set; }

        /// <summary>
        /// Date and DateSerializable both go through this field, so setting either one changes what
        /// the other returns; the implicit LaxDate conversions do the translation.
        /// </summary>
        private LaxDate _date;
        [IgnoreDataMember]
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// The data-contract serializer also writes private members marked DataMember, so the
        /// epoch-millisecond number reaches the wire while Date itself is ignored. Example: a
        /// stored 1000 reads back as one second past the Unix epoch, in local time.
        /// </summary>
        [DataMember(Name = "date", Order = 1)]
        private long DateSerializable
        {
            get { return _date; }
            set { _date = value; }
        }

        [DataMember(Name = "messageClass", Order = 2)]
        public string MessageClass { get; set; }

        [DataMember(Name = "subject", Order = 3)]
        public string Subject { get; set; }

        [DataMember(Name = "message", Order = 4)]
        public string Message { get; set; }

        [DataMember(Name = "attachment", Order = 5)]
        public string Attachment { get; set; }

        [DataMember(Name = "fileName", Order = 6)]
        public string FileName { get; set; }

        [DataMember(Name = "mimeType", Order = 7)]
        public string MimeType { get; set; }

        [DataMember(Name = "from", Order = 8)]
        public string From { get; set; }

        [DataMember(Name = "to", Order = 9)]
        public IList<string> To { get; set; }

        [DataMember(Name = "isNew", Order = 10)]
        public bool IsNew { get; set; }
    }

    /// <summary>
    /// Uses the same date pattern as ShortMessage, and also stores Duration in a LaxDuration that
    /// is serialized as whole seconds.
    /// </summary>
    [DataContract]
    internal class VoicemailRecord : IVoicemailRecord
    {
        [DataMember(Name = "id", Order = 0)]
        public long Id { get; set; }

        private LaxDate _date;
        [IgnoreDataMember]
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        [DataMember(Name = "date", Order = 1)]
        private long DateSerializable
        {
            get { return _date; }
            set { _date = value; }
        }

        private LaxDuration _duration;
        [IgnoreDataMember]
        public TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// Rounds to the nearest second on the way out, so a 2.6-second TimeSpan is written as 3. A
        /// value read in becomes an exact whole-second TimeSpan.
        /// </summary>
        [DataMember(Name = "duration", Order = 2)]
        private int DurationSerializable
        {
            get { return _duration; }
            set { _duration = value; }
        }

        [DataMember(Name = "from", Order = 3)]
        public string From { get; set; }

        [DataMember(Name = "cnam", Order = 4)]
        public string Cnam { get; set; }

        [DataMember(Name = "isNew", Order = 5)]
        public bool IsNew { get; set; }

        [DataMember(Name = "url", Order = 6)]
        public string Url { get; set; }

        /// <summary>
        /// Unlike the other members here, this wire name starts with a capital. Data-contract
        /// member names are matched case-sensitively, so it must stay exactly as written.
        /// </summary>
        [DataMember(Name = "InNetwork", Order = 7)]
        public bool InNetwork { get; set; }
    }

    [DataContract]
    internal class DeviceInfo
    {
        /// <summary>
        /// Holds the names already used. FilterName returns null for a repeat, and the members with
        /// EmitDefaultValue=false then leave that null out of the JSON.
        /// </summary>
        private HashSet<string> _names = new HashSet<string>();

        public DeviceInfo(string device)
        {
            _names = new HashSet<string>();
            // Device is filtered first, so it keeps its name and any later assembly name equal to
            // it is dropped.
            Device = FilterName(device);
            OsVersion = Environment.OSVersion.VersionString;
            LaxAssembly = NiceName(System.Reflection.Assembly.GetExecutingAssembly());
            // Example: if the entry assembly is this same library, its "Name vX" text matches
            // LaxAssembly, so EntryAssembly becomes null and is omitted from the JSON.
            EntryAssembly = NiceName(System.Reflection.Assembly.GetEntryAssembly());
            CallingAssembly = NiceName(System.Reflection.Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Reads the install ID from settings. When the stored value is Guid.Empty, it creates a
        /// new ID and saves it, so later calls return that same ID.
        /// </summary>
        public static Guid GetInstallId()
        {
            Guid id = Settings.Default.LaxClientInstallId;
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
                Settings.Default.LaxClientInstallId = id;
                Settings.Default.Save();
            }
            return id;
        }

        [DataMember(Name = "device", Order = 0)]
        public string Device { get; private set; }

        [DataMember(Name = "os", Order = 1)]
        public string OsVersion { get; private set; }

        [DataMember(Name = "lax", Order = 2, EmitDefaultValue = false)]
        public string LaxAssembly { get; private set; }

        [DataMember(Name = "entry", Order = 3, EmitDefaultValue = false)]
        public string EntryAssembly { get; private set; }

        [DataMember(Name = "caller", Order = 4, EmitDefaultValue = false)]
        public string CallingAssembly { get; private set; }

        /// <summary>
        /// The value is computed on each read, so serializing a DeviceInfo can create and save the
        /// install ID the first time.
        /// </summary>
        [DataMember(Name = "guid", Order = 5, EmitDefaultValue = false)]
        public Guid InstallId { get { return GetInstallId(); } }

        public override string ToString()
        {
            return GetJsonString(this);
        }

        private string NiceName(System.Reflection.Assembly assembly)
        {
            if (assembly == null) return null;
            var name = assembly.GetName();
            if (name == null) return null;
            var sb = new StringBuilder();
            sb.Append(name.Name);
            sb.Append(" v");
            sb.Append(name.Version);
            return FilterName(sb.ToString());
        }

        /// <summary>
        /// Returns null for null, empty or already-seen text. Otherwise it records the name and
        /// returns it unchanged.
        /// </summary>
        private string FilterName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!_names.Add(name)) return null;
            return name;
        }

        private string GetJsonString(object data)
        {
            if (data == null) return null;
            using (var stream = new MemoryStream())
            {
                // Writes any DateTime in ISO 8601 round-trip form and dictionaries as plain JSON
                // objects. SerializeReadOnlyTypes lets the getter-only InstallId member be
                // written.
                var settings = new DataContractJsonSerializerSettings
                {
                    DateTimeFormat = new DateTimeFormat("o"),
                    SerializeReadOnlyTypes = true,
                    UseSimpleDictionaryFormat = true
                };
                var serializer = new DataContractJsonSerializer(data.GetType(), settings);
                serializer.WriteObject(stream, data);
                // ToArray copies the whole buffer whatever the stream position, so no rewind is
                // needed after WriteObject.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// Keeps a DateTime and turns it into milliseconds since the Unix epoch only when the number is
    /// asked for.
    /// </summary>
    internal struct LaxDate
    {
        private readonly static DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private DateTime _value;

        /// <summary>
        /// Example: 86400000 gives one day past the epoch, returned in local time.
        /// </summary>
        public LaxDate(long value)
        {
            _value = LaxDateToDateTime(value);
        }

        public LaxDate(DateTime value)
        {
            _value = value;
        }

        /// <summary>
        /// These implicit conversions let a LaxDate field be assigned from and read as either a
        /// long or a DateTime, which the property pairs in ShortMessage and VoicemailRecord rely
        /// on.
        /// </summary>
        public static implicit operator LaxDate(long value)
        {
            return new LaxDate(value);
        }

        public static implicit operator LaxDate(DateTime value)
        {
            return new LaxDate(value);
        }

        public static implicit operator long(LaxDate value)
        {
            return value.ToLaxDate();
        }

        public static implicit operator DateTime(LaxDate value)
        {
            return value.ToDateTime();
        }

        public static long DateTimeToLaxDate(DateTime value)
        {
            // The fraction of a millisecond is truncated. A Local or Unspecified value is converted
            // to UTC first, so a date read back from LaxDateToDateTime gives the same number.
            return (long)value.ToUniversalTime().Subtract(_epoch).TotalMilliseconds;
        }

        public static DateTime LaxDateToDateTime(long value)
        {
            // The result is local time; DateTimeToLaxDate converts it back to UTC.
            return _epoch.AddMilliseconds(value).ToLocalTime();
        }

        public long ToLaxDate()
        {
            return DateTimeToLaxDate(_value);
        }

        /// <summary>
        /// A DateTime stored directly keeps its original Kind here; only values built from a number
        /// come back as local time.
        /// </summary>
        public DateTime ToDateTime()
        {
            return _value;
        }
    }

    /// <summary>
    /// Keeps a TimeSpan and converts it to and from a whole number of seconds held in an int.
    /// </summary>
    internal struct LaxDuration
    {
        private TimeSpan _value;

        public LaxDuration(int value)
        {
            _value = LaxDurationToTimeSpan(value);
        }

        public LaxDuration(TimeSpan value)
        {
            _value = value;
        }

        public static implicit operator LaxDuration(int value)
        {
            return new LaxDuration(value);
        }

        public static implicit operator LaxDuration(TimeSpan value)
        {
            return new LaxDuration(value);
        }

        public static implicit operator int(LaxDuration value)
        {
            return value.ToLaxDuration();
        }

        public static implicit operator TimeSpan(LaxDuration value)
        {
            return value.ToTimeSpan();
        }

        public static int TimeSpanToLaxDuration(TimeSpan value)
        {
            // Math.Round rounds a midpoint to the even value: 2.5 s gives 2 and 3.5 s gives 4. An
            // int holds about 68 years of seconds.
            return (int)Math.Round(value.TotalSeconds);
        }

        public static TimeSpan LaxDurationToTimeSpan(int value)
        {
            // Example: 90 gives 00:01:30, and a negative value gives a negative TimeSpan.
            return TimeSpan.FromSeconds(value);
        }

        public int ToLaxDuration()
        {
            return TimeSpanToLaxDuration(_value);
        }

        public TimeSpan ToTimeSpan()
        {
            return _value;
        }
    }

    /// <summary>
    /// Holds a list of the derived type as Child and a read-only view of the same list as the base
    /// type as Parent. Changes made through the Child list show through Parent because nothing is
    /// copied.
    /// </summary>
    internal class ParentChildList<TParent, TChild> where TChild : class, TParent
    {
        private IList<TChild> _child;
        /// <summary>
        /// SetList rebuilds this view each time, and it is null whenever the child list is null.
        /// </summary>
        private ParentList<TParent, TChild> _parent;

        public ParentChildList()
            : this(null)
        {
        }

        public ParentChildList(IList<TChild> list)
        {
            SetList(list);
        }

        public IList<TParent> Parent { get { return _parent; } }

        public IList<TChild> Child
        {
            get { return _child; }
            set { SetList(value); }
        }

        /// <summary>
        /// Casts each item to TChild, so an item of another TParent type throws
        /// InvalidCastException. The items are copied into a new list.
        /// </summary>
        private void CopyFrom(IEnumerable<TParent> items)
        {
            var list = new List<TChild>();
            foreach (var item in items)
            {
                list.Add((TChild)item);
            }
            SetList(list);
        }

        private void CopyFrom(IEnumerable<TChild> items)
        {
            SetList(new List<TChild>(items));
        }

        /// <summary>
        /// Stores the given list as is and wraps it in a new ParentList. A null list leaves both
        /// Parent and Child null.
        /// </summary>
        private void SetList(IList<TChild> list)
        {
            if (list == null)
            {
                _parent = null;
            }
            else
            {
                _parent = new ParentList<TParent, TChild>(list);
            }
            _child = list;
        }
    }

    /// <summary>
    /// A read-only IList&lt;TParent&gt; view over an IList&lt;TChild&gt;. Reads go straight to the
    /// wrapped list, and every mutating member throws NotSupportedException. Since TChild derives
    /// from TParent, each element converts upward without a runtime check.
    /// </summary>
    internal class ParentList<TParent, TChild> : IList<TParent> where TChild : class, TParent
    {
        /// <summary>
        /// Wraps the child enumerator and hands back each element as TParent.
        /// </summary>
        private class BaseListEnumerator : IEnumerator<TParent>
        {
            private IEnumerator<TChild> _enumerator;

            public BaseListEnumerator(IEnumerator<TChild> enumerator)
            {
                _enumerator = enumerator;
            }

            public TParent Current
            {
                get { return (TParent)_enumerator.Current; }
            }

            public void Dispose()
            {
                _enumerator.Dispose();
            }

            object System.Collections.IEnumerator.Current
            {
                get { return _enumerator.Current; }
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                _enumerator.Reset();
            }
        }

        private IList<TChild> _list;

        public ParentList(IList<TChild> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            _list = list;
        }

        public TParent this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                throw new NotSupportedException(this.GetType().Name + " is read-only.");
            }
        }

        public int IndexOf(TParent item)
        {
            // An item that is not a TChild, including null, cannot be in the list, so the method
            // returns -1 without searching. Contains follows the same rule.
            if (item is TChild)
            {
                return _list.IndexOf((TChild)item);
            }
            return -1;
        }

        public void Insert(int index, TParent item)
        {
            throw new NotSupportedException(this.GetType().Name + " is read-only.");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException(this.GetType().Name + " is read-only.");
        }

        public void Add(TParent item)
        {
            throw new NotSupportedException(this.GetType().Name + " is read-only.");
        }

        public void Clear()
        {
            throw new NotSupportedException(this.GetType().Name + " is read-only.");
        }

        public bool Contains(TParent item)
        {
            return (item is TChild) && (_list.Contains((TChild)item));
        }

        public void CopyTo(TParent[] array, int arrayIndex)
        {
            // Writes the items in list order starting at arrayIndex. If the array is too short,
            // IndexOutOfRangeException is thrown when the end is reached, after the earlier items
            // have been written.
            int index = arrayIndex;
            foreach (var item in _list)
            {
                array[index++] = item;
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(TParent item)
        {
            throw new NotSupportedException(this.GetType().Name + " is read-only.");
        }

        public IEnumerator<TParent> GetEnumerator()
        {
            return new BaseListEnumerator(_list.GetEnumerator());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Returns the wrapped list's own enumerator; either way the elements are the same
            // objects.
            return _list.GetEnumerator();
        }
    }
}
