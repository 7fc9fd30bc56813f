/*
 * Serializable holder of three boolean flags, all set together through the constructor.
 */
using System;

[Serializable]
public class CWhoToUpdate {
  public bool controlPanel;
  public bool notify;
  public bool wms;

  public CWhoToUpdate(bool controlPanel, bool notify, bool wms) {
    this.controlPanel = controlPanel;
    this.notify = notify;
    this.wms = wms;
  }
}
