/*
 * Contract for reading, adding and deleting a user's stored companies; CompanyService implements
 * it.
 */
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Services.Companies
{
    public interface ICompanyService
    {
        IEnumerable<Company> GetCompanyDetailsForUser(string userName);

        void InsertCompany(Company company);

        void DeleteCompany(Company company);
    }
}
