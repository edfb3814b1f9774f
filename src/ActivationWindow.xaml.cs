/*
 * Dialog that lets the user activate the software or start a trial online, and shows the computer
 * identifier so it can be copied. Both buttons go through one helper that awaits the service,
 * closes the dialog with a true result on success, or shows the service's message otherwise.
 */
using System.Windows;
using CommerceDeDetail.Licensing;

namespace CommerceDeDetail;

public partial class ActivationWindow : Window
{
    private readonly OnlineActivationService activationService = new();

    public ActivationWindow()
    {
        InitializeComponent();
        ComputerIdBox.Text = activationService.ComputerId;
        EstablishmentNameBox.Focus();
    }

    private void CopyComputerId_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(ComputerIdBox.Text);
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        await CompleteActivation(() => activationService.ActivateAsync(EstablishmentNameBox.Text, ""));
    }

    private async void Trial_Click(object sender, RoutedEventArgs e)
    {
        await CompleteActivation(() => activationService.StartTrialAsync(EstablishmentNameBox.Text));
    }

    private async Task CompleteActivation(Func<Task<OnlineActivationResult>> action)
    {
        // Both buttons are disabled together so a second request cannot start while one is
        // pending; the finally block re-enables them even when the call throws.
        ActivateButton.IsEnabled = TrialButton.IsEnabled = false;
        ErrorText.Text = "Connexion à Dorbetec…";
        ErrorText.Visibility = Visibility.Visible;
        try
        {
            var result = await action();
            if (result.IsValid)
            {
                DialogResult = true;
            }
            else
            {
                ErrorText.Text = result.Message;
            }
        }
        finally
        {
            ActivateButton.IsEnabled = TrialButton.IsEnabled = true;
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }
}
