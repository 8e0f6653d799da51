/*
 * Sample endpoints under api/values. GET returns the fixed pair "value1" and "value2", and GET by
 * id returns "value". POST, PUT and DELETE accept their input and return empty success without
 * storing anything.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;

namespace GalreTor.TEF.WebApi.Controllers
{
    [Route("api/[controller]")]
    public class ValuesController : Controller
    {
        // GET: api/values
        [HttpGet]
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET api/values/5
        [HttpGet("{id}")]
        public string Get(int id)
        {
            // The id is ignored.
            return "value";
        }

        // POST api/values
        [HttpPost]
        public void Post([FromBody]string value)
        {
        }

        // PUT api/values/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/values/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
