/*
 * Routed event data holding a decimal's new and old values, fixed at construction.
 */
#region

using System.Windows;

#endregion

namespace FireBird_Config_Tool;

public class MyValuechangedEventArgs(RoutedEvent id, decimal myNewValue, decimal myOldValue) : RoutedEventArgs(id)
{
    public decimal MyNewValue { get; } = myNewValue;
    public decimal MyOldValue { get; } = myOldValue;
}
