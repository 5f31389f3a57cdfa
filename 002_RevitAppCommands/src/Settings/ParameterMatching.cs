/*
 * Three choices; a default ParameterMatching value, zero, is All.
 */
namespace ChonkRevit2026.Settings;

public enum ParameterMatching
{
    All,
    None,
    SubSet
}
