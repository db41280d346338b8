/*
 * Reads every current cage stock entry from the stock repository inside a transaction, maps each
 * entity to a GetCageCurrentStockOutDto with the AutoMapper profile, and adds each result to the
 * builder. A success message is then added and the transaction committed. The steps run in this
 * order: begin the transaction, read and map, add the message, commit. If the repository returns
 * no entries, the result holds only the message.
 */
using AutoMapper;

using Newtonsoft.Json;

using Bralavia.Business.CageStock.Domain;
using Bralavia.Business.CageStock.Domain.Entities;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;
using Bralavia.Business.CageStock.Interfaces.Repositories;
using Bralavia.Business.CageStock.UseCases.Mappers;
using Bralavia.Core.Adapters.Enums;
using Bralavia.Core.Infrastructure.DataAccess.Interfaces;
using Bralavia.Core.Infrastructure.Interactors;

using static Bralavia.Core.Adapters.Enums.LoggerEnums;

namespace Bralavia.Business.CageStock.UseCases.Interactors
{
    /// <summary>
    /// Interactor to GetCageCurrentStock
    /// </summary>
    public class GetCageCurrentStockInteractor : Interactor<GetCageCurrentStockOutDto, GetCageCurrentStockOutDto>
    {
        /// <summary>
        /// Mapper
        /// </summary>
        protected readonly IMapper Mapper;

        /// <summary>
        /// Constructor of GetCageCurrentStockInteractor
        /// </summary>
        /// <param name="unitOfWorkFactory">Unit Of Work Factory</param>
        /// <param name="cageCurrentStockRepository">CageCurrentStock Repository</param>
        public GetCageCurrentStockInteractor(IUnitOfWorkFactory unitOfWorkFactory, ICageCurrentStockRepository cageCurrentStockRepository) : base(unitOfWorkFactory, cageCurrentStockRepository)
        {
            // Each interactor instance builds its own mapper from the profile. The profile's
            // ReverseMap is what makes the entity-to-DTO direction used below available.
            Mapper = new MapperConfiguration(cfg => cfg.AddProfile<GetCageCurrentStockInteractorProfile>()).CreateMapper();
        }

        /// <summary>
        /// Implementation of OnExecute method for GetCageCurrentStockInteractor 
        /// </summary>
        /// <param name="data">Dto entry</param>
        /// <param name="resultBuilder">Builder for output message</param>
        protected override void OnExecute(GetCageCurrentStockOutDto data, Core.UseCases.Interfaces.IRequestResultBuilder<GetCageCurrentStockOutDto> resultBuilder)
        {
            Log.Write(LevelsLog.debug, "Entry in Bralavia.Business.CageStock.UseCases.Interactors.GetCageCurrentStockInteractor - OnExecute");

            Log.Write(LevelsLog.debug, $"BeginTransaction()");
            // The repository is fetched and read only after the transaction begins. If any later
            // step throws, CommitTransaction at the end is never reached.
            BeginTransaction();

            Log.Write(LevelsLog.debug, $"Call GetCageCurrentStock()");
            var cageCurrentStockRepository = GetRepository<ICageCurrentStockRepository>();

            foreach (var item in cageCurrentStockRepository.GetCageCurrentStock())
            {
                // The interpolated string, including the JSON serialization of the entity, is
                // built before Log.Write is called, so it costs the same for every item.
                Log.Write(LevelsLog.debug, $"Map entity - {JsonConvert.SerializeObject(item)}" );
                // The mapping uses the entity-to-DTO direction created by ReverseMap in
                // GetCageCurrentStockInteractorProfile.
                resultBuilder.AddValue(Mapper.Map<GetCageCurrentStockOutDto>(item));
            }            

            Log.Write(LevelsLog.debug, $"Add message");
            resultBuilder?.AddMessage("data was retrieved sucessfully");

            Log.Write(LevelsLog.debug, $"CommitTransaction()");
            CommitTransaction();

            Log.Write(LevelsLog.debug, "Salimos en Bralavia.Business.CageStock.UseCases.Interactors.GetCageCurrentStockInteractor - OnExecute");
        }
    }
}
