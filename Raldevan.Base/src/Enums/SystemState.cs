/*
 * Three states numbered from 0, so Active is the default value.
 */
namespace Raldevan.Base.Enums;

public enum SystemState
{
    Active,
    Suspended,
    Timeout
}
