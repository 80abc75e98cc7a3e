/*
 * Thin layer over the Company repository: reads a user's stored companies by UserName and adds or
 * removes single rows.
 */
using Intuit.FenriVex.QBOWinClient.DAL.Repository;
using Intuit.FenriVex.QBOWinClient.Model;
using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Services.Companies
{
    /// <summary>
    /// Companies (realms) remembered for a user who stays signed in.
    /// </summary>
    public class CompanyService : ICompanyService
    {
        private readonly IRepository<Company> repository;

        public CompanyService(IRepository<Company> repository)
        {
            this.repository = repository;
        }

        public IEnumerable<Company> GetCompanyDetailsForUser(string userName)
        {
            // Only UserName is matched, so companies of every realm for that user come back.
            return repository.Find(new { UserName = userName });
        }

        public void InsertCompany(Company company)
        {
            repository.Insert(company);
        }

        public void DeleteCompany(Company company)
        {
            // Deletion is keyed by Id, so the company should come from a find or an insert.
            repository.Delete(company);
        }
    }
}
