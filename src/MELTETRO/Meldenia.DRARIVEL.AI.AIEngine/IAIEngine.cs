/*
 * Read-only program name and version that an engine exposes to services.
 */
using System;

namespace Brimerel.DRARIVEL.AI.AIEngine
{
    public interface IAIEngine
    {
        string ProgramName { get; }

        Version ProgramVersion { get; }
    }
}
