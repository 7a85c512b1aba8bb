/*
 * Groups the shop and user data and initialises both, shop first, through Init.
 */
using UnityEngine;

namespace CenterNS
{
    public class Data
    {
        public ShopData Shop = new ShopData();
        public UserData User = new UserData();

        public void Init()
        {
            Shop.Init();
            User.Init();
        }
    }
}
