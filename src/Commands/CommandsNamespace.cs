namespace FireBird_Config_Tool.Commands
{
    // Keeps the namespace named by `using FireBird_Config_Tool.Commands;` (MainWindowViewModel.4.cs); holds no commands.
    internal static class CommandsNamespace
    {
    }
}
