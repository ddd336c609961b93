// Stands in for MvvmCross' MvvmCross.Commands: sync and async commands, plain and typed. Every
// command is also a non-generic IMvxCommand (and so a System.Windows.Input.ICommand).
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Commands run their delegate only when CanExecute allows it. Typed commands get default(T)
    /// through the untyped calls, and async commands start their task and return without awaiting
    /// it.
    /// </summary>
    public interface IMvxCommand : ICommand
    {
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
    }

    /// <summary>Shared change event. An untyped parameter that is not a T counts as default(T).</summary>
    public abstract class MvxCommandBase
    {
        /// <summary>Nothing in the app raises it, so handlers are not kept.</summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        protected static T Cast<T>(object parameter) => parameter is T value ? value : default;

        /// <summary>Sync Execute of an async command: a failure that happens before the first await is rethrown.</summary>
        protected static void Run(Task task)
        {
            if (task.IsCompleted)
                task.GetAwaiter().GetResult();
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        bool IMvxCommand.CanExecute() => CanExecute(default(T));
        void IMvxCommand.Execute() => Execute(default(T));
        bool ICommand.CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        void ICommand.Execute(object parameter) => Execute(Cast<T>(parameter));
    }

    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();
        public bool CanExecute(object parameter) => CanExecute();

        /// <summary>
        /// Unlike MvvmCross, whose async commands by default answer CanExecute with false while a
        /// run is still going, this stub keeps no running state, so a second Execute starts another
        /// run at once.
        /// </summary>
        public void Execute() => Run(CanExecute() ? _execute() : Task.CompletedTask);
        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter) => Run(CanExecute(parameter) ? _execute(parameter) : Task.CompletedTask);

        bool IMvxCommand.CanExecute() => CanExecute(default(T));
        void IMvxCommand.Execute() => Execute(default(T));
        bool ICommand.CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        void ICommand.Execute(object parameter) => Execute(Cast<T>(parameter));
    }
}
