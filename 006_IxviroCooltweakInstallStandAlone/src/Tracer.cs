using System;
using System.Diagnostics;
using System.Reflection;
using System.Web.Script.Serialization;

namespace Ixviro.Cooltweak.Install.StandAlone
{
  public static class Tracer
  {

    /// <summary>
    /// Null gives an empty string. The SimpleTypeResolver adds a "__type" field naming each
    /// object's type to the JSON.
    /// </summary>
    public static string JSonSerialize(this object data)
    {
      if (data == null)
        return string.Empty;

      var oSerializer = new JavaScriptSerializer(new SimpleTypeResolver());

      return oSerializer.Serialize(data);
    }


    public static bool Dbg(string msg)
    {
      return true;
    }

    
    public static bool Info(string msg)
    {
      return true;
    }


    /// <summary>
    /// Returns false when serialization failed or produced an empty string.
    /// </summary>
    public static bool TraceObject(string msg, object o)
    {
      var callType = Assembly.GetCallingAssembly();

      string json = "";
      try
      {
        json = o == null ? "null" : JSonSerialize(o);
      }
      catch
      {
      }

      Trace.WriteLine(callType.FullName + ": DUMP : " + msg + " " + json);
      return string.IsNullOrEmpty(json) ? false : true;
    }


    /// <summary>
    /// Returns false only if building or writing the trace line threw; the catch then retries the
    /// same line and adds the new exception.
    /// </summary>
    public static bool Error(string msg, Exception ex)
    {
      var callType = Assembly.GetCallingAssembly();

      try
      {
        Trace.WriteLine(callType.FullName + ": ERROR : " + msg + " " + ex);
        return true;
      }
      catch (Exception eeeh)
      {
        Trace.WriteLine(callType.FullName + ": ERROR : " + msg + " " + ex);
        Trace.WriteLine(callType.FullName + ": ERROR : " + msg + " " + eeeh);

        return false;
      }
    }
  }
}
