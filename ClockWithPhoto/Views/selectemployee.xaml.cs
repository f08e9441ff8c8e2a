/*
 * Lets the user pick a department and then an employee, and enrols the chosen employee's id
 * through App.ip. The constructor brands the page and fills the department picker from the rows in
 * App.m_szEmployees. Changing the department rebuilds the employee picker together with a parallel
 * list of ids. Login_Tapped reads that list at the employee picker's index, and index 0 of both
 * pickers is a placeholder entry.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClockWithPhoto.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class selectemployee : ContentPage
    {
        string[][] szEmployeeRows;
        string[][] szClientRows;
        /// <summary>
        /// Kept parallel to cbEmployees.Items: entry 0 is "-1" for the placeholder and each later
        /// entry is the row[0] id of the employee at the same picker index.
        /// </summary>
        List<string> selectedEmployees = new List<string>();
        List<string> selectedClients = new List<string>();

        public selectemployee()
        {
            InitializeComponent();
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            if (App.m_szEmployees != null)
            {

                cbDepartments.Items.Clear();
                cbDepartments.Items.Add("<Select Department>");
                cbDepartments.SelectedIndex = 0;
                string[][] szRows = App.mp.getReturnedRows(App.m_szEmployees);
                int i = 1;

                string szSelectedDepartment = "";

                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Department"))
                {
                    szSelectedDepartment = Application.Current.Properties["Department"] as string;
                }

                string szDepartmentsAdded = "";

                // A department is skipped only when it equals the previous row's, so rows must
                // arrive grouped by column 2; for example, departments A, A, B, A would list A
                // twice. i is the picker index the next department will get, which lets a saved
                // "Department" property be reselected.
                foreach (string[] row in szRows)
                {
                    if (szDepartmentsAdded != row[2])
                    {
                        cbDepartments.Items.Add(row[2]);
                        if (szSelectedDepartment == row[2])
                            cbDepartments.SelectedIndex = i;
                        i++;
                    }
                    szDepartmentsAdded = row[2];
                }
            }

        }


        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        async void Login_Tapped(object sender, EventArgs e)
        {
            // Index 0 is the "<Select Department>" placeholder, so this also catches a page left
            // at its default.
            if (cbDepartments.SelectedIndex == 0)
            {
                await DisplayAlert("Clocking", "Please select a department", "Close");
                return;
            }

            if (cbEmployees.SelectedIndex == 0)
            {
                await DisplayAlert("Clocking", "Please select an employee", "Close");
                return;
            }


            // Because selectedEmployees mirrors the picker items, the picker index maps directly
            // to the employee id in row[0].
            App.ip.Enrol(selectedEmployees[cbEmployees.SelectedIndex]);

            Navigation.PopAsync();
        }


        private void cbDepartments_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (App.m_szEmployees != null)
            {

                cbEmployees.Items.Clear();
                cbEmployees.Items.Add("<Select Employee>");
                cbEmployees.SelectedIndex = 0;

                selectedEmployees.Clear();
                selectedEmployees.Add("-1");

                szEmployeeRows = App.mp.getReturnedRows(App.m_szEmployees);
                int i = 1;
                string szDepartment = cbDepartments.Items[cbDepartments.SelectedIndex];

                // Each row holds the id in column 0, the display name in column 1 and the
                // department in column 2. Only rows whose department matches the selected text are
                // added.
                foreach (string[] row in szEmployeeRows)
                {
                    if (szDepartment == row[2])
                    {
                        cbEmployees.Items.Add(row[1]);
                        selectedEmployees.Add(row[0]);
                        i++;
                    }
                }
            }
        }
    }
}
