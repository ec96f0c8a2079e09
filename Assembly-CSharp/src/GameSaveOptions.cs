/*
 * Combinable save options; MemoryOnly (768) includes the Memory bit (256), so a test for Memory
 * also matches MemoryOnly.
 */
using System;

[Flags]
public enum GameSaveOptions
{
    None = 0,

    AutoSave = 1,

    QuickSave = 2,

    Incremental = 16,

    Memory = 256,

    MemoryOnly = 512 + 256,

    Threaded = 4096
}
