/*
 * Pairs a display name with a BusyTag image name as an immutable value.
 */
using QuaveBex.BusyTagBridge.Helpers;

namespace QuaveBex;

public readonly record struct BusyTagItem(string Name, BusyTagImageName ImageName);
