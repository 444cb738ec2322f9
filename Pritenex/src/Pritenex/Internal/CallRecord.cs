/*
 * Call-history entry read from and written to the API with data contracts. Date and duration
 * travel as plain numbers through private serializable properties, while public code sees DateTime
 * and TimeSpan. Each pair shares one nullable backing field, converted by casts through LaxDate
 * and LaxDuration, so a null on the wire stays null on either side.
 */
using System;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class CallRecord : ICallRecord
  {
    [DataMember(Name = "id", Order = 0)]
    public long Id {set;get;}
    /// <summary>
    /// Private, yet the serializer still reads and writes it; it exposes the date as a long by
    /// casting through LaxDate.
    /// </summary>
    [DataMember(Name = "date", Order = 1)]
    long? DateSerializable
    {
      get
      {
        return this._date.HasValue ? (long)this._date.Value : (long?)null;
      }
      set
      {
        this._date = value.HasValue ? (LaxDate)value.Value : (LaxDate?)null;
      }
    }
    /// <summary>
    /// Single store behind both Date and DateSerializable, so setting either one changes what the
    /// other returns.
    /// </summary>
    LaxDate? _date;
    [IgnoreDataMember]
    public DateTime? Date
    {
      get
      {
        return this._date.HasValue ? (DateTime)this._date.Value : (DateTime?)null;
      }
      set
      {
        this._date = value.HasValue ? (LaxDate)value.Value : (LaxDate?)null;
      }
    }
    [DataMember(Name = "type", Order = 2)]
    public string Type {set;get;}
    [DataMember(Name = "duration", Order = 3)]
    int? DurationSerializable
    {
      get
      {
        return this._duration.HasValue ? (int)this._duration.Value : (int?)null;
      }
      set
      {
        this._duration = value.HasValue ? (LaxDuration)value.Value : (LaxDuration?)null;
      }
    }
    /// <summary>
    /// Shared store for Duration and DurationSerializable, holding the seconds-or-ticks form only
    /// as LaxDuration defines it.
    /// </summary>
    LaxDuration? _duration;
    [IgnoreDataMember]
    public TimeSpan? Duration
    {
      get
      {
        return this._duration.HasValue ? (TimeSpan)this._duration.Value : (TimeSpan?)null;
      }
      set
      {
        this._duration = value.HasValue ? (LaxDuration)value.Value : (LaxDuration?)null;
      }
    }
    [DataMember(Name = "from", Order = 4)]
    public string From {set;get;}
    [DataMember(Name = "fromCnam", Order = 5)]
    public string FromCnam {set;get;}
    [DataMember(Name = "to", Order = 6)]
    public string To {set;get;}
    [DataMember(Name = "toCnam", Order = 7)]
    public string ToCnam {set;get;}
    /// <summary>
    /// Nullable, so a reply without a cost leaves null instead of 0.
    /// </summary>
    [DataMember(Name = "cost", Order = 8)]
    public decimal? Cost {set;get;}
  }
}
