/*
 * Declares the client class, whose constructor takes an endpoint name.
 */
using SolneRix.MinetixGamesServiceReference;


namespace SolneRix
{
	public class MinetixGamesServiceClient
	{
		public MinetixGamesServiceClient(string endPointName)
		{
		}
	}
}
