using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using ASE.Squirrel;
using ASE.Wpf.Models;

namespace Example
{
    class Customer : BaseModel
    {
        private string _name;

        [Required(ErrorMessage = "Name is required")]
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
                Validator.ValidateProperty(value);
            }
        }
    }

    /// <summary>
    /// A WPF program's start with the parts of the library that need no window: settings restore,
    /// install events, the update check and a validated model. Usage: Example.exe RELEASE_FOLDER
    /// [--squirrel-install VERSION ...]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string feed = args.Length > 0 ? args[0] : "Releases";
            Updater.RestoreSettings();
            Updater.GetOrCreate().HandleEvents(feed);

            var done = new ManualResetEventSlim();
            Updater.GetOrCreate().CanUpdate(feed, (canUpdate, error) =>
            {
                Helper.ConsoleWrite("CanUpdate", canUpdate, error);
                done.Set();
            });
            done.Wait();

            var customer = new Customer();
            customer.UseValidateAndDirtyFlag(customer);
            customer.Name = "";
            Helper.ConsoleWrite("HasErrors", customer.HasErrors, string.Join("; ", customer.GetErrors(nameof(Customer.Name)).Cast<string>()), "IsDirty", customer.IsDirty);
        }
    }
}
