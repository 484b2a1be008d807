/*
 * Carries one progress text for ModuleTypeAutoDetect's ProgressMessage event.
 */
using System;

namespace OBRELIA.Obdario.DiagnosticTool.Util
{
    class ProgressEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
