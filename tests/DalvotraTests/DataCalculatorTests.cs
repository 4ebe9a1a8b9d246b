using System;
using Xunit;

namespace DalvotraTests
{
    // The side menu's Data Calculator: a slider and an entry per kind of use, kept in step, and the month's total.
    public class DataCalculatorTests : PhoneTest, IDisposable
    {
        // It needs no network.
        public DataCalculatorTests() => WebApi.Internet = false;

        public void Dispose() => WebApi.Internet = true;

        // The slider of the use the label names is the line below it, its entry the line below that.
        int Slider(string use) => Phone.Screen().FindIndex(l => l.Text == use) + 1;

        string Line(int index) => Phone.Screen()[index].Text;

        [Fact]
        public void TheTotalAddsTheUsesAndAnOverRangeEntryIsHeldAtTheSlidersEnd()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");
            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitFor("AccountPage");
            OpenTheMenu();
            Phone.Tap("Data Calculator");
            WaitFor("DataCalculator", 5);
            Assert.True(Shows("0KB"));

            // The e-mail slider moves in steps of 100: dragged to 130 it rests on 100; 100 e-mails are 9000 KB.
            int emails = Slider("Emails - Sent and Received");
            Phone.Type(emails.ToString(), "130");
            Assert.Equal("[slider 100 (0..20000)]", Line(emails));
            Assert.Equal("[entry : 100]", Line(emails + 1));
            Assert.True(Shows("8.79MB"));
            // Two hours of HD video typed in its entry move its slider; the total is in GB now.
            int hd = Slider("HD Video - Hours Streamed");
            Phone.Type((hd + 1).ToString(), "2");
            Assert.Equal("[slider 2 (0..200)]", Line(hd));
            Assert.True(Shows("3.94GB"));

            // 25000 e-mails, past the slider's end, are held at 20000, and the app goes on.
            Phone.Type((emails + 1).ToString(), "25000");
            Assert.Equal("[entry : 20000]", Line(emails + 1));
            Assert.Equal("[slider 20000 (0..20000)]", Line(emails));
            Assert.True(Shows("5.65GB"));

            Phone.Tap("Reset Sliders");
            Assert.Equal("[slider 0 (0..20000)]", Line(emails));
            Assert.Equal("[entry : 0]", Line(emails + 1));
            Assert.Equal("[slider 0 (0..200)]", Line(hd));
            Assert.True(Shows("0KB"));
        }
    }
}
