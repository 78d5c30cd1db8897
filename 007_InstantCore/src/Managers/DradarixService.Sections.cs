using InstantCore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    /// <summary>
    /// Classe responsável por exercer todas as atividades em relação ao cliente DradaRix.
    /// </summary>
    public partial class DradarixService
    {
        /// <summary>
        /// Busca na API todos os itens da seção e converte.
        /// </summary>
        /// <param name="section"> Seção da qual irá buscar os itens.</param>
        /// <param name="paginationIndex">Index inicial para a paginação.</param>
        /// <param name="paginationCount">Index final para pagonição.</param>
        /// <returns></returns>
        public InstantResult GetSectionItems(InstantSection section, int paginationIndex = 0, int paginationCount = 0)
        {
            // Every exception inside the try, including the InstantError.Throw calls, is caught
            // below and returned as FAILED with the exception in Error. Callers check Status and
            // do not catch.
            var result = new InstantResult();
            try
            {
                // Assegura método validado.
                checkAccess();

                // Verifica conexão com internet.
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                RestResult r;

                //Request para a api.
                if (_restManager.Get(APICalls.GetInstantSectionItems(section.Oid, paginationIndex, paginationCount), ResultType.JSON, out r, -1) != InstantStatus.SUCCESS)
                    InstantError.Throw("NETWORK_ERROR");

                if (r.Status != InstantStatus.SUCCESS)
                {
                    // An empty section comes back as NO_ITEM_FIND rather than as an empty list. It
                    // is treated as success with zero items, so callers never see it as a failure.
                    if (r.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        section.Items.Clear();
                        // Clear runs before the new list is assigned, so any other reference to
                        // the old list is emptied as well.
                        section.Items = new List<InstantItem>();
                        section.ItemsTotal = 0;
                        result.Status = InstantStatus.SUCCESS;
                        return result;
                    }
                    else
                    {

                        InstantError.Throw("OPERATION_ERROR", r.Error);
                    }
                }
                section.Items.Clear();
                // Total is the server's count for the whole section, not this page's count. A page
                // that returns fewer items than Total is normal when paginating.
                section.ItemsTotal = r.Result.Total;
                // Percorrer todos os items da resposta.
                foreach (var itemObj in r.Result.Contents.items)
                {
                    var item = new InstantItem();
                    // result is reassigned on each item. The object returned on success is the one
                    // from the last item.Create, or the fresh one when the response had no
                    // contents.
                    result = item.Create(itemObj);
                    if (result.Status != InstantStatus.SUCCESS)
                    {
                        // One bad item aborts the whole page. Items added before it stay in
                        // section.Items because the list was already cleared and partly refilled.
                        InstantError.Throw("ERROR_CREATING_ITEM", result.Error);
                    }

                    section.Items.Add(item);
                }
                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Salva ou atualiza um item da seção.
        /// </summary>
        /// <param name="item"> Item que será criado ou salvo.</param>
        /// <param name="sectionId"> Seção que irá conter esse Item.</param>
        /// <returns></returns>
        public InstantResult SaveItemToSection(ref InstantItem item, int sectionId)
        {
            var result = new InstantResult();
            try
            {
                // Assegura método validado.
                checkAccess();

                // Verifica conexão com internet.
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // Criar modelo para o Item.
                Models.Content model;
                // result.Error is still null at this point, because result has not been filled
                // yet. The thrown error therefore carries no inner detail.
                if (Models.Content.CreateFromInstantItem(item, out model, sectionId) != InstantStatus.SUCCESS)
                    InstantError.Throw("ERROR_CREATING_ITEM", result.Error);

                // Converter modelo para json.
                var jsonString = JsonConvert.SerializeObject(model);
                // The -1 passed below is the same timeout argument used by the other calls except
                // GetCurrentUser, which passes 3000.
                RestResult insertResult;

                //Request para a api.
                if (_restManager.PostJSON("admin/MPConfigWeb/Menu/SaveSmartContent", jsonString, ResultType.JSON, out insertResult, -1) != InstantStatus.SUCCESS)
                    InstantError.Throw("NETWORK_ERROR");


                // Verificou se houve um erro ao realizar a request.
                if (insertResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", insertResult.Error);
                }

                // Pegar o id do item e colocar no modelo.
                var itemObj = JsonConvert.DeserializeObject<dynamic>((string)insertResult.Result.moniker);
                item.Oid = (int)itemObj[0].Oid;

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        /// <summary>
        /// Atualiza/Cria a seção na API.
        /// </summary>
        /// <param name="section"> Seção a ser atualizada.</param>
        /// <param name="dradarix"> Objeto que faz parte do modelo de seção.</param>
        /// <returns></returns>
        public InstantStatus SaveSection(ref InstantSection section, DradarixObj dradarix)
        {
            // This method returns a bare status rather than an InstantResult, and it discards the
            // exception. Unlike the other methods, it checks neither checkAccess nor connectivity
            // before posting.
            InstantStatus resultStatus = InstantStatus.FAILED;

            try
            {
                // Criar o modelo da seção.
                object sectionModel;
                resultStatus = section.GetModel(dradarix, out sectionModel);
                if (resultStatus != InstantStatus.SUCCESS)
                {
                    // A model failure is returned with its own status. Only failures from the
                    // request and from later steps collapse to FAILED.
                    return resultStatus;
                }
                string relativeURI;
                Dictionary<string, object> postParameters;
                APICalls.SaveSection(_user.Token, sectionModel, out relativeURI, out postParameters);

                //Request para a api.
                resultStatus = _restManager.Post(relativeURI, postParameters, ResultType.JSON, out var r, -1);

                if (resultStatus != InstantStatus.SUCCESS)
                    InstantError.Throw("NETWORK_ERROR");

                if (r.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", r.Error);
                }

                var insertResult = r.Result.item;

                var itemResult = insertResult;
                // section.Oid is set only after the cast succeeds. On any failure the section
                // keeps its previous Oid.
                var menuItemOid = (int)itemResult.Oid;

                // Pega OID necessário
                section.Oid = menuItemOid;
                return resultStatus;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Busca o usuário atual na API.
        /// </summary>
        /// <param name="user"> Usuário obtido na API.</param>
        /// <returns></returns>
        public InstantResult GetCurrentUser(out InstantUser user)
        {
            // No checkAccess call is made here, unlike the item methods, so this call can run
            // before access is validated.
            InstantResult result = new InstantResult();
            user = null;
            try
            {
                // Verifica conexão com internet.
                if (!RESTManager.CheckForInternet())
                {
                    return NoConnection();
                }

                // Request para a api.
                if (_restManager.Get("admin/Account/GetCurrentVisitor", ResultType.JSON, out var insertResult, 3000) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", insertResult.Error);

                if (insertResult.Status != InstantStatus.SUCCESS)
                {
                    InstantError.Throw("OPERATION_ERROR", insertResult.Error);
                }

                // Cast Visitor (DradarixUser) para Usuário.
                if (insertResult.Result.Visitor != null)
                {
                    user = castVisitorToUser(insertResult.Result.Visitor);
                    // A null from castVisitorToUser is reported as INVALID_CAST rather than
                    // FAILED. In that case user stays null.
                    if (user == null)
                    {
                        result.Status = InstantStatus.INVALID_CAST;
                        return result;
                    }
                }
                else
                {
                    // A response with no Visitor ends as FAILED with a NO_USER error, and user
                    // stays null.
                    InstantError.Throw("NO_USER");
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception e)
            {
                result.Error = e;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
    }
}
