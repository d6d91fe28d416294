using System;
using System.IO;
using System.Reflection;

namespace Ixviro.Cooltweak.Install.StandAlone
{
  /// <summary>
  /// Log writer bound to one file path; each message opens, appends to and closes the file, so no
  /// handle is held between calls.
  /// </summary>
  public class InstallTracer
  {
    public static InstallTracer Get(string path)
    {
      return new InstallTracer(path);
    }


    public string LogFilePath { get; protected set; }


    protected InstallTracer(string filePath)
    {
      LogFilePath = filePath;

      // The header is written only when the file is new, so repeated runs append to the same log.
      if (!File.Exists(filePath))
      {
        using (var strm = File.Create(filePath))
        using (var strmWriter = new StreamWriter(strm))
        {
          strmWriter.WriteLine("CoolTweak install log file\n\n");
        }
      }
    }


    /// <summary>
    /// Debug messages reach only Tracer, never the log file.
    /// </summary>
    public bool Dbg(string msg)
    {
      Tracer.Dbg(msg);
      return true;
    }


    public bool Info(string msg)
    {
      Tracer.Info(msg);
      WriteMessage(msg);
      return true;
    }


    /// <summary>
    /// Serialization failures are swallowed, leaving an empty value after the equals sign rather
    /// than throwing.
    /// </summary>
    public bool TraceObject(string msg, object o)
    {
      string json = "";
      try
      {
        json = (o == null) ? "null" : Tracer.JSonSerialize(o);
      }
      catch
      {
      }


      string m = string.Format("{0} = {1}", msg, json);

      return WriteMessage(m);
    }


    /// <summary>
    /// The file write is wrapped so that logging an error never throws back into setup.
    /// </summary>
    public bool Error(string msg, Exception ex)
    {
      Tracer.Error(msg, ex);
      try
      {
        return WriteMessage(msg + ". " + ex);
      }
      catch (Exception eeeh)
      {
        Tracer.Error(msg, eeeh);
        return false;
      }
    }

    private bool WriteMessage(string message)
    {
      try
      {
        // Because this runs inside WriteMessage, the calling assembly is the one containing
        // InstallTracer, not the external caller.
        var callType = Assembly.GetCallingAssembly();

        using (var stringWriter = new StreamWriter(LogFilePath, true))
        {
          stringWriter.WriteLine(string.Format("{0}:\t{1}:\t{2}\n", DateTime.Now.ToString("s"),callType.FullName, message));
        }
      }
      catch (Exception e)
      {
        Tracer.Error(string.Format("Impossible d'écrire dans le fichier de log {0}", LogFilePath), e);
        return false;
      }

      return true;
    }
  }
}
