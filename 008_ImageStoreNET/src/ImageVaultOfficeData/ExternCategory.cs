/*
 * Holds a category's id and name, as GetCategories returns and UpdateImage takes.
 */
using System;

namespace ImageVaultOfficeData
{
    public class ExternCategory
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }
    }
}
