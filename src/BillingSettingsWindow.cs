/*
 * Window built in code for editing the billing details used on sales, either for the establishment
 * or for a chosen existing customer. A combo box lists the establishment first under the key
 * "company", then one entry per customer keyed by "customer:" plus the phone. Changing the
 * selection reloads every text box from the store, and the save button writes the fields back
 * under the same key. For the establishment, the name, phone, address, email and identifiers are
 * also saved to the company profile.
 */
using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Models;

namespace CommerceDeDetail;

public sealed class BillingSettingsWindow : Window
{
    public BillingSettingsWindow(StoreDataService store, CaisseAppearance appearance)
    {
        Title = "Coordonnées de facturation";
        Width = 640;
        Height = 740;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        DocumentWindowTheme.Apply(this, appearance);
        SetResourceReference(BackgroundProperty, "PageBrush");
        // L’établissement est la fiche proposée par défaut ; les clients
        // existants peuvent être sélectionnés dans la liste.
        var panel = new StackPanel { Margin = new Thickness(24) };
        var scrollViewer = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Content = scrollViewer;
        panel.Children.Add(new TextBlock
        {
            Text = "Choisissez l’établissement ou un client existant. Enregistrez avant de changer de fiche.",
            TextWrapping = TextWrapping.Wrap
        });
        // Customer keys embed the phone number, so two customers with the same phone produce the
        // same key, and LoadSelected then picks the first match.
        var options = new List<KeyValuePair<string, string>> { new("company", "Établissement") };
        options.AddRange(store.LoadCustomers().Select(c => new KeyValuePair<string, string>("customer:" + c.Phone, c.FullName + " — " + c.Phone)));
        var selector = new ComboBox { ItemsSource = options, DisplayMemberPath = "Value", SelectedValuePath = "Key", Margin = new Thickness(0, 12, 0, 12), Height = 36 };
        panel.Children.Add(selector);
        var controls = new Dictionary<string, TextBox>();
        // Field adds a label and a text box to the panel and registers the box under its key. Keys
        // must be unique because Dictionary.Add throws on a duplicate.
        TextBox Field(string key, string label)
        {
            panel.Children.Add(new TextBlock { Text = label });
            var box = new TextBox { Height = 34, Margin = new Thickness(0, 4, 0, 10) };
            controls.Add(key, box);
            panel.Children.Add(box);
            return box;
        }
        Field("Name", "Nom / raison sociale (le client se modifie dans Clients)");
        Field("Phone", "Téléphone (identifiant client conservé)");
        foreach (var (key, label) in new[]
        {
            ("Address", "Adresse"), ("Email", "Email"), ("RegistrationNumber", "Registre du commerce — RC"),
            ("TaxIdentificationNumber", "Identifiant fiscal — NIF"), ("StatisticalIdentificationNumber", "Identifiant statistique — NIS"),
            ("LegalForm", "Forme juridique"), ("Activity", "Activité"), ("Capital", "Capital social, si applicable"),
            ("Fax", "Fax, si applicable"), ("TaxNote", "Mention fiscale complémentaire (ne change pas les taux produits)")
        })
            Field(key, label);
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap };
        var save = new Button { Content = "Enregistrer les coordonnées", Margin = new Thickness(0, 8, 0, 8) };
        panel.Children.Add(save);
        panel.Children.Add(status);
        void LoadSelected(object? _, SelectionChangedEventArgs? __)
        {
            var key = (string?)selector.SelectedValue ?? "company";
            var current = store.LoadBillingDetails(key);
            var profile = store.LoadCompanyProfile();
            // Every public property of BillingDetails is copied into the box with the same name,
            // so each property needs a matching field key or the lookup throws; null values become
            // empty text.
            foreach (var p in typeof(BillingDetails).GetProperties()) controls[p.Name].Text = (string?)p.GetValue(current) ?? "";
            // Name and phone are editable only for the establishment; a customer's phone stays its
            // identifier and is kept read-only here.
            controls["Name"].IsReadOnly = controls["Phone"].IsReadOnly = key != "company";
            // For the establishment, profile values overwrite the name, phone, address, email and
            // three identifier boxes loaded just above, so the company profile takes precedence
            // for those fields.
            if (key == "company")
            {
                controls["Name"].Text = profile.Name; controls["Phone"].Text = profile.Phone; controls["Address"].Text = profile.Address;
                controls["Email"].Text = profile.Email; controls["RegistrationNumber"].Text = profile.RegistrationNumber;
                controls["TaxIdentificationNumber"].Text = profile.TaxIdentificationNumber;
                controls["StatisticalIdentificationNumber"].Text = profile.StatisticalIdentificationNumber;
            }
            else
            {
                var customer = store.LoadCustomers().First(c => "customer:" + c.Phone == key);
                controls["Name"].Text = customer.FullName;
                controls["Phone"].Text = customer.Phone;
            }
            status.Text = "";
        }
        selector.SelectionChanged += LoadSelected;
        save.Click += (_, _) =>
        {
            try
            {
                var key = (string?)selector.SelectedValue ?? "company";
                var name = Text("Name");
                // Only the name is required; the exception is caught below and its message shown
                // in the status line.
                if (name.Length == 0) throw new InvalidOperationException("Le nom est obligatoire.");
                var details = new BillingDetails
                {
                    Address = Text("Address"), Email = Text("Email"), RegistrationNumber = Text("RegistrationNumber"),
                    TaxIdentificationNumber = Text("TaxIdentificationNumber"), StatisticalIdentificationNumber = Text("StatisticalIdentificationNumber"),
                    LegalForm = Text("LegalForm"), Activity = Text("Activity"), Capital = Text("Capital"), Fax = Text("Fax"), TaxNote = Text("TaxNote")
                };
                // Only the establishment updates the company profile, while billing details are
                // saved for every key, including the company.
                if (key == "company")
                    store.SaveCompanyProfile(new CompanyProfile
                    {
                        Name = Text("Name"), Phone = Text("Phone"), Address = details.Address, Email = details.Email,
                        RegistrationNumber = details.RegistrationNumber, TaxIdentificationNumber = details.TaxIdentificationNumber,
                        StatisticalIdentificationNumber = details.StatisticalIdentificationNumber
                    });
                store.SaveBillingDetails(key, details);
                status.Text = "Coordonnées enregistrées pour les prochaines ventes.";
            }
            catch (Exception ex) { status.Text = ex.Message; }
        };
        // Every read trims the text, so a name made only of spaces counts as empty.
        string Text(string name) => controls[name].Text.Trim();
        // Setting index 0 raises SelectionChanged, which runs LoadSelected and fills the form with
        // the establishment when the window opens.
        selector.SelectedIndex = 0;
    }
}
