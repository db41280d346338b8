/*
 * Registers one AutoMapper map between the cage stock output DTO and the CageCurrentStock entity.
 * ReverseMap adds the entity-to-DTO direction that GetCageCurrentStockInteractor uses.
 */
using AutoMapper;

using Bralavia.Business.CageStock.Domain.Entities;
using Bralavia.Business.CageStock.Interfaces.Dtos.Out;

namespace Bralavia.Business.CageStock.UseCases.Mappers
{
    /// <summary>
    /// Map Profile GetCageCurrentStockInteractor
    /// </summary>
    public class GetCageCurrentStockInteractorProfile : Profile
    {
        /// <summary>
        /// Mappers to GetCageCurrentStock
        /// </summary>
        public GetCageCurrentStockInteractorProfile()
        {
            _ = CreateMap<GetCageCurrentStockOutDto, CageCurrentStock>().ReverseMap();
        }
    }
}
