namespace DeltaMasterApp.Core.Services
{
    /// <summary>
    /// The button the user chose in the code-lock dialog and the code entered.
    /// </summary>
    public class CodeLockDialogResult
    {
        public DialogResult? Result { get; set; }

        public string Password { get; set; }
    }
}
