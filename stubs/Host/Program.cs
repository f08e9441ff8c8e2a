// Stand-in for the app's Android head and the device, which are not built here: it starts Forms on
// the console platform of Platform.cs, creates the real App and hands it the camera, toast and
// reopen handlers, does the renderer's part for alerts and prompts, and drives the pages with
// commands read one a line from standard input, printing the screen after each.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ClockWithPhoto.Host
{
    public static class Head
    {
        static readonly PropertiesFile properties = new PropertiesFile();
        static readonly object subscriber = new object();
        static string photoFile;
        static bool started;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Host PHOTO [PROPERTIES]");
                return 2;
            }
            Start(args[0], args.Length > 1 ? args[1] : "properties.json");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Run(line);
            Save();
            return 0;
        }

        /// <summary>Starts the app as the head does: the photo is what the camera sees, the properties file is the device's store.</summary>
        public static void Start(string photo, string propertiesPath)
        {
            photoFile = photo;
            properties.Path = propertiesPath;
            if (!started)
            {
                started = true;
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.RegisterSingleton<IDeserializer>(properties);
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, ShowAlert);
                MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, ShowPrompt);
            }
            MainThread.Instance.RunUntilIdle(() =>
            {
                var app = new App();
                app.PassFunction(TakePhoto);
                app.PassToast(text => { Console.WriteLine("Toast: " + text); return Task.CompletedTask; });
                app.PassReOpen(ReOpenCamera);
                app.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
                app.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(app.MainPage)) EnablePlatform(app.MainPage); };
                EnablePlatform(app.MainPage);
            });
            PrintScreen();
        }

        /// <summary>Runs one command, waits until the app is idle, saves the properties and prints the screen.</summary>
        public static void Run(string command)
        {
            string[] words = command.Trim().Split(' ', 3);
            MainThread.Instance.RunUntilIdle(() => Execute(words));
            Save();
            PrintScreen();
        }

        static void Execute(string[] words)
        {
            var tabs = (TabbedPage)Application.Current.MainPage;
            if (words[0] == "tab")
            {
                tabs.CurrentPage = tabs.Children[int.Parse(words[1])];
                return;
            }
            if (words.Length < 2 || !"tap type enter pick".Split(' ').Contains(words[0]))
            {
                Console.WriteLine("Commands: tap NAME, type NAME TEXT, enter NAME, pick NAME INDEX, tab N, quit");
                return;
            }
            object control = Controls(TopPage()).FirstOrDefault(c => c.Name == words[1] && Visible(c.Control)).Control;
            switch (control)
            {
                case Button button when words[0] == "tap" && button.IsEnabled:
                    ((IButtonController)button).SendClicked();
                    break;
                // The whole text is set in one step, so TextChanged fires once. Typing on a device
                // changes the text one character at a time.
                case Entry entry when words[0] == "type":
                    entry.Text = words.Length > 2 ? words[2] : "";
                    break;
                case Entry entry when words[0] == "enter":
                    ((IEntryController)entry).SendCompleted();
                    break;
                case Picker picker when words[0] == "pick":
                    picker.SelectedIndex = int.Parse(words[2]);
                    break;
                default:
                    Console.WriteLine("No such control to " + words[0] + ": " + words[1]);
                    break;
            }
        }

        static void Save() => MainThread.Instance.RunUntilIdle(() => Application.Current.SavePropertiesAsync());

        /// <summary>The camera: the head takes a photo and hands its bytes to the app.</summary>
        static bool TakePhoto(string direction)
        {
            Console.WriteLine("Camera: photo " + photoFile);
            App.mp.ClockIn(File.ReadAllBytes(photoFile));
            return true;
        }

        static bool ReOpenCamera(string message)
        {
            Console.WriteLine("Camera: reopened, " + (App.mp.m_szFrontBack == "1" ? "front" : "rear"));
            return true;
        }

        /// <summary>
        /// Every alert resolves here with false, the result of its Cancel button, so code awaiting
        /// an accept-or-cancel DisplayAlert always takes the cancel path. On the device the result
        /// is the button the user taps.
        /// </summary>
        static void ShowAlert(Page page, AlertArguments alert)
        {
            Console.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]");
            alert.SetResult(false);
        }

        /// <summary>
        /// The answer is the next line of standard input, so that line is not run as a command, and
        /// it is null once input has ended. On the device the answer is the typed text, or null on
        /// Cancel.
        /// </summary>
        static void ShowPrompt(Page page, PromptArguments prompt)
        {
            Console.WriteLine("Prompt: " + prompt.Title + ": " + prompt.Message);
            prompt.SetResult(Console.ReadLine());
        }

        /// <summary>The renderer's part: a page on screen is platform-enabled, so its alerts reach the head.</summary>
        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                EnablePlatform(child);
        }

        static Page TopPage()
        {
            Page page = ((TabbedPage)Application.Current.MainPage).CurrentPage;
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        /// <summary>The page's named controls, in the order of its XAML.</summary>
        static (string Name, Element Control)[] Controls(Page page) => page.GetType()
            .GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(f => typeof(Element).IsAssignableFrom(f.FieldType))
            .Select(f => (f.Name, f.GetValue(page) as Element))
            .Where(c => c.Item2 != null)
            .ToArray();

        static bool Visible(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement visual && !visual.IsVisible)
                    return false;
            return true;
        }

        static void PrintScreen()
        {
            var tabs = (TabbedPage)Application.Current.MainPage;
            Page page = TopPage();
            Console.WriteLine("=== " + tabs.CurrentPage.Title + " tab " + tabs.BarBackgroundColor.ToHex() + ": " + page.GetType().Name + " ===");
            foreach (var (name, control) in Controls(page).Where(c => Visible(c.Control)))
            {
                switch (control)
                {
                    case Button button:
                        Console.WriteLine($"  button {name} \"{button.Text}\" {button.BackgroundColor.ToHex()}" + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case Label label:
                        Console.WriteLine($"  label {name} \"{label.Text}\"");
                        break;
                    case Span span:
                        Console.WriteLine($"  label {name} \"{span.Text}\"");
                        break;
                    case Entry entry:
                        Console.WriteLine($"  entry {name} \"{entry.Text}\"");
                        break;
                    case Picker picker:
                        Console.WriteLine($"  picker {name} [{string.Join(" | ", picker.Items.Select((item, i) => i + ": " + item))}] selected {picker.SelectedIndex}");
                        break;
                }
            }
        }
    }
}
