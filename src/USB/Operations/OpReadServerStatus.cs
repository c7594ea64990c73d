/*
 * Queues one command that reads the server status and, after that command has run, copies its
 * status byte into ServerStatus.
 */
using System;
using System.Collections.Generic;
using SelraNia.USB.Cmds;

namespace SelraNia.USB.Operations
{
  public class OpReadServerStatus : OperationBase
  {
    CmdReadServerStatus _readStatus;

    public OpReadServerStatus()
    {
    }

    public Byte ServerStatus
    {
      get;
      set;
    }

    public override bool PrepareCommands()
    {
      _commands = new List<BaseUSBCmd>();

      _readStatus = new CmdReadServerStatus();
      if (!_readStatus.PreparePayload()) return false;
      _commands.Add(_readStatus);

      return true;
    }

    public override void LoadProperties()
    {
      // ServerStatus holds the Byte default of zero until this assignment.
      ServerStatus = _readStatus.Status;
    }
  }
}
