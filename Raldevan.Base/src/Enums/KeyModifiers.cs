/*
 * Flags with power-of-two values, so modifiers combine: Control|Shift is 3.
 */
using System;

namespace Raldevan.Base.Enums;

[Flags]
public enum KeyModifiers
{
    None = 0,
    Control = 1,
    Shift = 2,
    Alt = 4
}
