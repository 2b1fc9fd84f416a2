using System;

/// <summary>
/// What the builder may pick under the mouse. Distinct bits, combined with | and tested with &.
/// </summary>
[Flags]
public enum SelectionOptions
{
    Parts = 1 << 0,
    Components = 1 << 1,
    ConnectionPairs = 1 << 2
}
