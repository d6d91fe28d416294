/*
 * Holds the result of a login attempt: a status, which stays Undefined when the parameterless
 * constructor is used, and a list of messages that callers add to through the read-only Messages
 * property.
 */
using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Editor.Controls.Login
{
  public class AuthenticationInfo
  {
    public enum AuthenticationStatuses
    { 
      Undefined,
      Success,
      Failure,
      Timeout,
      Aborted
    }
    
    public AuthenticationStatuses AuthenticationStatus { get; set; }
    
    protected readonly IList<String> messages = new List<String>();
    public IList<String> Messages
    {
      get { return messages; }
    }

    public AuthenticationInfo()
    {    
    }
    
    public AuthenticationInfo(AuthenticationStatuses status)
    {
      AuthenticationStatus = status;
    }
  }
}
