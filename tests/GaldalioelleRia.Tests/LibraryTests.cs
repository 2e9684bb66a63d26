/*
 * Checks two library rules without a phone: book info made under an ebk3 file name is found by the
 * bare name, and an empty user id file yields a new id.
 */
using Galdalio.elleRia.BookView;
using Xunit;

namespace GaldalioelleRia.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void BookInfoOfAnEbk3BookIsFoundByItsDisplayName()
        {
            Storage.Fresh();
            var opera = new BookInfoOpera();
            opera.CreateInfo("《书》.ebk3", 1012717);
            Assert.Equal(1012717, opera.LoadInfo("《书》").ID);
        }

        [Fact]
        public void AnEmptyUserIdFileGivesANewUserId()
        {
            Storage.Fresh();
            Storage.Write("elleRiaUserId.dat", new byte[0]);
            CommonHelper.userIdString = "";
            Assert.Matches("&p1=[0-9]{14}&", CommonHelper.Parameters);
        }
    }
}
