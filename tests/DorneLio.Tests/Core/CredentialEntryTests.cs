using System;
using DorneLio.Core.Presenter;
using Xunit;

namespace DorneLio.Tests.Core
{
    public class CredentialEntryTests
    {
        private const string Cred = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
        private readonly EmailCredPresenter _presenter = new EmailCredPresenter();

        [Fact]
        public void PartialBoxAcceptsInputButDoesNotMoveOn()
        {
            var r = _presenter.ValidateCredInput(new[] { "3F25", "", "", "", "" }, 0);
            Assert.True(r.CanAcceptInput);
            Assert.False(r.CanMoveToNextfield);
            Assert.False(r.IsValid);
            Assert.Equal(Guid.Empty, r.Credential);
        }

        [Fact]
        public void FullBoxMovesOnAndUpperCaseCountsAsHex()
        {
            var r = _presenter.ValidateCredInput(new[] { "3F2504E0", "", "", "", "" }, 0);
            Assert.True(r.CanAcceptInput);
            Assert.True(r.CanMoveToNextfield);
        }

        [Theory]
        [InlineData("3f25g")]       // not hex
        [InlineData("3f2504e0a")]   // longer than the box
        public void BadBoxIsRefused(string text)
        {
            var r = _presenter.ValidateCredInput(new[] { text, "", "", "", "" }, 0);
            Assert.False(r.CanAcceptInput);
            Assert.False(r.CanMoveToNextfield);
        }

        [Fact]
        public void AllBoxesCompleteGiveTheCredential()
        {
            var r = _presenter.ValidateCredInput(Cred.ToUpper().Split('-'), 4);
            Assert.True(r.IsValid);
            Assert.Equal(Guid.Parse(Cred), r.Credential);
        }

        [Fact]
        public void WholeCredentialPastedInOneBox()
        {
            var r = _presenter.ValidateCredInput(new[] { "", Cred, "", "", "" }, 1);
            Assert.True(r.CanAcceptInput);
            Assert.True(r.IsValid);
            Assert.Equal(Guid.Parse(Cred), r.Credential);
        }

        [Fact]
        public void LinkPassWithNoCurrentBox()
        {
            var r = _presenter.ValidateCredInput(Cred.Split('-'), -1);
            Assert.False(r.CanAcceptInput);
            Assert.False(r.CanMoveToNextfield);
            Assert.True(r.IsValid);
            Assert.Equal(Guid.Parse(Cred), r.Credential);
        }

        [Fact]
        public void WrongFieldCountIsNotValid()
        {
            var r = _presenter.ValidateCredInput(new[] { "3f2504e0", "4f89", "11d3", "9a0c", "0305", "e82c3301" }, -1);
            Assert.False(r.IsValid);
            Assert.Equal(Guid.Empty, r.Credential);
        }
    }
}
