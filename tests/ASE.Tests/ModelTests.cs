/*
 * Exercises BaseModel validation and dirty tracking through a Person model whose setters store the
 * value and then validate it against its data-annotation attributes. Error tests watch
 * ErrorsChanged and read GetErrors. Dirty tests drive IsDirty through setters, DirtyProperty,
 * ClearDirtyProperties and Dispose, which the tests show clears errors and stops dirty marking.
 * BaseViewModel is checked for PropertyChanged order and dirtiness.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ASE.Wpf.Models;
using ASE.Wpf.ViewModels;
using Xunit;

namespace ASE.Tests
{
    public class ModelTests
    {
        class Person : BaseModel
        {
            private string _name;
            private string _code;

            public Person()
            {
                // Called here because DirtyProperty throws NullReferenceException on a model that
                // never called it, as DirtyPropertyBeforeUseValidateAndDirtyFlagThrows expects.
                UseValidateAndDirtyFlag(this);
            }

            [Required(ErrorMessage = "Name is required")]
            [StringLength(5, ErrorMessage = "Name is too long")]
            public string Name
            {
                get { return _name; }
                set
                {
                    // Storing before validating means the model keeps an invalid value and reports
                    // errors for it rather than rejecting it.
                    SetProperty(ref _name, value);
                    Validator.ValidateProperty(value);
                }
            }

            /// <summary>
            /// Each rule reports its own message, so a value like "ab" breaks both: two characters
            /// is under three, and it holds no digit.
            /// </summary>
            [MinLength(3, ErrorMessage = "Code is too short")]
            [RegularExpression("[0-9]+", ErrorMessage = "Code takes digits")]
            public string Code
            {
                get { return _code; }
                set
                {
                    SetProperty(ref _code, value);
                    Validator.ValidateProperty(value);
                }
            }

            public void MarkName(bool isDirty)
            {
                DirtyProperty(ref _name, isDirty, nameof(Name));
            }
        }

        [Fact]
        public void ValidatePropertyReportsAndReplacesAndClearsErrors()
        {
            var person = new Person();
            var changed = new List<string>();
            person.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            person.Name = "";
            Assert.True(person.HasErrors);
            Assert.Equal(new[] { "Name is required" }, person.GetErrors("Name").Cast<string>());
            // Setting "" over the initial null is a change, so Required fails and a single
            // ErrorsChanged names Name.
            Assert.Equal(new[] { "Name" }, changed);

            person.Name = "Too long";
            Assert.Equal(new[] { "Name is too long" }, person.GetErrors("Name").Cast<string>());

            person.Name = "Ann";
            Assert.False(person.HasErrors);
            Assert.Empty(person.GetErrors("Name"));
            // Three events: the first error, its replacement by the length error, and the clearing
            // once "Ann" passes both rules.
            Assert.Equal(3, changed.Count);
        }

        [Fact]
        public void ValidatePropertiesChecksEveryPropertyAndDisposeClearsErrors()
        {
            var person = new Person();
            person.Code = "ab";

            person.Validator.ValidateProperties();

            var allErrors = person.Validator.GetAllErrors().Cast<string>().ToList();
            // Two entries, one per property with errors. Name is still null, so Required fails,
            // and Code's two messages come joined by ", ", which the split undoes. Sorting makes
            // the check independent of order.
            Assert.Equal(2, allErrors.Count);
            Assert.Equal(new[] { "Code is too short", "Code takes digits", "Name is required" },
                allErrors.SelectMany(e => e.Split(new[] { ", " }, StringSplitOptions.None)).OrderBy(e => e));
            person.Dispose();
            Assert.False(person.HasErrors);
        }

        [Fact]
        public void DirtyTrackingFollowsChangesAndMarks()
        {
            var person = new Person();
            Assert.False(person.IsDirty);

            person.Name = "Ann";
            Assert.True(person.IsDirty);
            person.MarkName(false);
            Assert.False(person.IsDirty);
            person.MarkName(true);
            Assert.True(person.IsDirty);
            person.ClearDirtyProperties();
            Assert.False(person.IsDirty);

            person.Dispose();
            person.Name = "Bob";
            // After Dispose, a real change no longer marks the model dirty.
            Assert.False(person.IsDirty);
        }

        [Fact]
        public void DirtyPropertyBeforeUseValidateAndDirtyFlagThrows()
        {
            string name = null;
            Assert.Throws<NullReferenceException>(() => new BaseModel().DirtyProperty(ref name, true, "Name"));
        }

        [Fact]
        public void ViewModelPropertiesRaiseChangesAndMarkDirty()
        {
            var viewModel = new BaseViewModel();
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            viewModel.UseValidateAndDirtyFlag(viewModel);

            viewModel.IsContentLoaded = false;
            viewModel.LoadingHeader = "Saving...";

            // Both setters raise PropertyChanged in assignment order, and afterwards the view
            // model is dirty.
            Assert.Equal(new[] { "IsContentLoaded", "LoadingHeader" }, changed);
            Assert.True(viewModel.IsDirty);
        }
    }
}
