/*
 * Declares three exception types that carry only a message, plus data holders for match results:
 * MatchIndex, MatchResult and MatchRaster are structs, while CacheData is a class. No type here
 * holds logic beyond storing what it is given. The structs hold arrays by reference, so copying a
 * struct copies its counters but shares its arrays with the original.
 */
using System;
using System.Collections.Generic;
using System.Linq; // to enable Linq

namespace SpikingNeuronLib
  {
  /// <summary>
  /// Like the two exception types below it, this adds no fields and passes the message straight to
  /// the base Exception.
  /// </summary>
  public class UninitializedException : Exception
    {
    public UninitializedException(string message)
        : base(message)
      {
      }
    }
  public class NoTemplatesException : Exception
    {
    public NoTemplatesException(string message)
        : base(message)
      {
      }
    }
  public class NoDataSourceException : Exception
    {
    public NoDataSourceException(string message)
        : base(message)
      {
      }
    }
  /// <summary>
  /// Copying this struct gives independent TimeIndex and MatchCount values, but both copies point
  /// at the same MatchedEvents array, so editing one copy's array shows up in the other.
  /// </summary>
  public struct MatchIndex
    {
    private int _TimeIndex;
    private int _MatchCount;
    private bool[] _MatchedEvents;

    public int TimeIndex
      {
      get
        {
        return _TimeIndex;
        }
      set
        {
        _TimeIndex = value;
        }
      }
    public int MatchCount
      {
      get
        {
        return _MatchCount;
        }
      set
        {
        _MatchCount = value;
        }
      }
    public bool[] MatchedEvents
      {
      get
        {
        return _MatchedEvents;
        }
      set
        {
        _MatchedEvents = value;
        }
      }
    /// <summary>
    /// Stores the array reference as given, with no copy and no check that MatchCount agrees with
    /// the number of true entries.
    /// </summary>
    public MatchIndex(int timeIndex, int matchCount, bool[] matchedEvents)
      {
      _TimeIndex = timeIndex;
      _MatchCount = matchCount;
      _MatchedEvents = matchedEvents;
      }
    }
  /// <summary>
  /// A default MatchResult has null Tag, MatchPattern and CoincidentFiringEvents and zero for every
  /// integer, so readers must allow for nulls.
  /// </summary>
  public struct MatchResult
    {
    private string _Tag;
    private int _TemplateID;
    private int _UniqueID;
    private int _Index;
    private int _Offset;
    private int _MatchCount;
    private string _MatchPattern;
    private FiringEvent[] _CoincidentFiringEvents;
    public string Tag
      {
      get
        {
        return _Tag;
        }
      set
        {
        _Tag = value;
        }
      }
    public Int32 TemplateID
      {
      get
        {
        return _TemplateID;
        }
      set
        {
        _TemplateID = value;
        }
      }
    public Int32 UniqueID
      {
      get
        {
        return _UniqueID;
        }
      set
        {
        _UniqueID = value;
        }
      }
    public Int32 Index
      {
      get
        {
        return _Index;
        }
      set
        {
        _Index = value;
        }
      }
    public Int32 Offset
      {
      get
        {
        return _Offset;
        }
      set
        {
        _Offset = value;
        }
      }
    public Int32 MatchCount
      {
      get
        {
        return _MatchCount;
        }
      set
        {
        _MatchCount = value;
        }
      }
    public string MatchPattern
      {
      get
        {
        return _MatchPattern;
        }
      set
        {
        _MatchPattern = value;
        }
      }
    public FiringEvent[] CoincidentFiringEvents
      {
      get
        {
        return _CoincidentFiringEvents;
        }
      set
        {
        _CoincidentFiringEvents = value;
        }
      }
    /// <summary>
    /// Every argument is assigned unchanged; nothing is validated or copied.
    /// </summary>
    public MatchResult(
      string tag,
      Int32 templateID,
      Int32 uniqueID,
      Int32 index,
      Int32 offset,
      Int32 matchCount,
      string matchPattern,
      FiringEvent[] coincidentFiringEvents)
      {
      _Tag = tag;
      _TemplateID = templateID;
      _UniqueID = uniqueID;
      _Index = index;
      _Offset = offset;
      _MatchCount = matchCount;
      _MatchPattern = matchPattern;
      _CoincidentFiringEvents = coincidentFiringEvents;
      }
    }
  // 2d arrays of matched templates and data
  public struct MatchRaster
    {
    /// <summary>
    /// These are jagged arrays, so each row may have its own length.
    /// </summary>
    private int[][] _DataMatch;
    private int[][] _TemplateMatch;
    public int[][] DataMatch
      {
      get
        {
        return _DataMatch;
        }
      set
        {
        _DataMatch = value;
        }
      }
    public int[][] TemplateMatch
      {
      get
        {
        return _TemplateMatch;
        }
      set
        {
        _TemplateMatch = value;
        }
      }
    /// <summary>
    /// Keeps both references as passed; nothing checks that the two arrays have the same shape.
    /// </summary>
    public MatchRaster(int[][] dataMatch, int[][] templateMatch)
      {
      _DataMatch = dataMatch;
      _TemplateMatch = templateMatch;
      }
    }
  /// <summary>
  /// Being a class, a CacheData instance is shared by reference, unlike the structs above.
  /// </summary>
  public class CacheData
    {
    private List<FiringEvent> _FiringData;
    /// <summary>
    /// Public field rather than a property; only the constructor sets it here.
    /// </summary>
    public int LastAccess;
    public List<FiringEvent> FiringData
      {
      get
        {
        return _FiringData;
        }
      set
        {
        _FiringData = value;
        }
      }
    public CacheData(List<FiringEvent> firings, int lastAccess)
      {
      // The list is kept by reference, so later changes the caller makes to it are seen through
      // FiringData.
      _FiringData = firings;
      LastAccess = lastAccess;
    }
  }
  }
